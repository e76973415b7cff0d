using System.Xml;

using XPathParser.Api;

namespace XPath2Expression
{
	/// <summary>
	/// interface for expression context factory.
	/// </summary>
	public interface IExpressionContextFactory
	{
		/// <summary>
		/// Returns ExpressionContext.
		/// </summary>
		/// <returns>Returns ExpressionContext.</returns>
		IExpressionContext GetExpressionContext( XmlNode context );

		/// <summary>
		/// Clear.
		/// </summary>
		void Clear();
	}
}
