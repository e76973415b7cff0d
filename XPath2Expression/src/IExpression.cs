using System.Collections.Generic;
using System.Xml;

namespace XPath2Expression
{
	/// <summary>
	/// interface for expression.
	/// </summary>
	public interface IExpression
	{
        /// <summary>
        /// Specifies whether the expression has variables.
        /// </summary>
        bool HasVariables { get; }

		/// <summary>
		/// Get expression variable names.
		/// </summary>
		/// <returns>Variable name list.</returns>
		List<XmlQualifiedName> GetExpressionVariableNames();

		/// <summary>
		/// Binds variables based on expression variables provided.
		/// </summary>
		/// <param name="expressionVariables">Expression variables.</param>
		void BindVariables( List<IExpressionVariable> expressionVariables );

		/// <summary>
		/// Evaluate expression and return type should be XPath2Value type.
		/// </summary>
		/// <param name="context">Expression context.</param>
		/// <param name="expressionVariables">Expression variables.</param>
		/// <returns>Returns XPath2Value type.</returns>
		XPath2Value EvaluateExpression( IExpressionContext context, List<IExpressionVariable> expressionVariables = null );

		/// <summary>
		/// Evaluates expression and returns STRONG type variable.
		/// </summary>
		/// <typeparam name="T">Generic variable type.</typeparam>
		/// <param name="context">Expression context.</param>
		/// <param name="expressionVariables">Expression variable list.</param>
		/// <returns>Returns generic typed variable.</returns>
		T EvaluateExpression<T>( IExpressionContext context, List<IExpressionVariable> expressionVariables = null );
	}
}
