/*
 * Declares xfi:u-equal in the XBRL instance function namespace, accepting one or two arguments and
 * declaring an optional xs:boolean result. ArgumentTypes lists a single optional element type, and
 * MakeFunctionCall returns a new UEqualXfiCall that performs the comparison.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class UEqualXfi : ExtensionFunctionDefinition
{
	public override QName FunctionName
	{
		get
		{
			return new QName("http://www.xbrl.org/2008/function/instance", "u-equal");
		}
	}

	public override int MinimumNumberOfArguments
	{
		get
		{
			return 1;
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
			return new XdmSequenceType[1]
			{
				new XdmSequenceType(XdmNodeKind.Element, '?')
			};
		}
	}

	public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
	{
		return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
	}

	public override bool TrustResultType =>
		true;

	public override ExtensionFunctionCall MakeFunctionCall()
	{
		return new UEqualXfiCall();
	}
}
