using System.Xml.Linq;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Supplies cached expression contexts for XML elements.
    /// </summary>
    public interface IExpressionContextFactory
    {
        /// <summary>
        /// Получить контекст
        /// </summary>
        /// <param name="context">XElement</param>
        /// <returns>Контекст</returns>
        IExpressionContext GetExpressionContext(XElement context);
        /// <summary>
        /// очистка кеша
        /// </summary>
        void Clear();
    }
}
