using System.Xml;

using XPathParser.Api;

namespace XPath2Expression
{
	/// <summary>
	/// Interface for expression variable.
	/// </summary>
	public interface IExpressionVariable : IGetXdmValue
	{
		/// <summary>
		/// Variable name.
		/// </summary>
		XmlQualifiedName Name
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies whether to bind as a sequence.
		/// </summary>
		bool BindAsSequence
		{
			// When set, the variable is bound as a whole sequence rather than as a single item.
			get;
			set;
		}
	}
}
