/*
 * Describes the s-equal extension function to the XPath engine: its name in the function-instance
 * namespace, a fixed arity of two and an optional boolean result. The comparison itself is left to
 * the call object that MakeFunctionCall creates.
 */
using System.Xml.Schema;
using XPathParser.Api;
using XBRLConverter.Assertion.Formula.Functions;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;


namespace XBRLConverter.Assertion.Formula.Functions
{
	/// <summary>
	/// Declares s-equal with two arguments and a boolean result.
	/// </summary>
	public class SEqualXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "s-equal");
			}
		}

		public override int MinimumNumberOfArguments
		{
			get
			{
				return 2;
			}
		}

		public override int MaximumNumberOfArguments
		{
			get
			{
				return 2;
			}
		}

		public override XdmSequenceType[] ArgumentTypes
		{
			get
			{
				return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
			}
		}

		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			// The result may be a single boolean or empty, as the '?' occurrence allows.
			return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
		}
		public override bool TrustResultType
		{
			get
			{
				return true;
			}
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			// Every call gets a new SEqualXfiCall, so no state is carried between evaluations.
			return new SEqualXfiCall();
		}
	}
}
