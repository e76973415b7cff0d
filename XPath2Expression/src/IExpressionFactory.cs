using System.Xml;

namespace XPath2Expression
{
	/// <summary>
	/// interface for expression factory.
	/// </summary>
	public interface IExpressionFactory
	{
        /// <summary>
        /// Gets or set namespaces.
        /// </summary>
        XmlNamespaceManager Namespaces { get; set; }

		/// <summary>
		/// Gets XPath2Expression type.
		/// </summary>
		/// <param name="expression">Expression text.</param>
		/// <returns>Returns XPath2Expression type.</returns>
		IExpression GetExpression( string expression );

		/// <summary>
		/// Clear.
		/// </summary>
		void Clear();
	}
}
