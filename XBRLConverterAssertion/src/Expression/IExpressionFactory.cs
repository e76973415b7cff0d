using System.Collections.Generic;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Фабрика выражений
    /// </summary>
    public interface IExpressionFactory
    {
        /// <summary>
        /// Namaespace`ы для компиляции выражений
        /// </summary>
        Dictionary<string, string> Namespaces 
        { 
            get; 
            // Implementations may merge values into the existing set instead of replacing it.
            set; 
        }

        /// <summary>
        /// Получить скомпилированное выражение
        /// </summary>
        /// <param name="expression">XPath-выражение</param>
        /// <returns>Скомпилированное выражение</returns>
        IExpression GetExpression(string expression);
        /// <summary>
        /// очистка кеша
        /// </summary>
        void Clear();
    }
}
