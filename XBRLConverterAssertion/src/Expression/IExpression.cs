using System.Collections.Generic;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Выражение
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        /// Есть ли переменные?
        /// </summary>
        bool HasVariables { get; }

        /// <summary>
        /// Перечень имен переменных
        /// </summary>
        /// <returns></returns>
        List<string> GetExpressionVariableNames();
        /// <summary>
        /// Задание значений переменных
        /// </summary>
        /// <param name="expressionVariables">Наборы переменных</param>
        void BindVariables(List<IExpressionVariable> expressionVariables);
        /// <summary>
        /// Вычисление выражения
        /// </summary>
        /// <param name="context">Текущий контекст</param>
        /// <param name="expressionVariables">Наборы переменных</param>
        /// <returns>Результат выражения</returns>
        XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
        /// <summary>
        /// Вычисление выражения для указанного типа значения
        /// </summary>
        /// <typeparam name="T">Тип результата</typeparam>
        /// <param name="context">Текущий контекст</param>
        /// <param name="expressionVariables">Наборы переменных</param>
        /// <returns>Результат выражения</returns>
        T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
    }
}
