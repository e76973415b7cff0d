/*
 * Declares xfi:precision in the XBRL instance function namespace, with exactly one optional
 * element argument and an optional xs:integer result. A new PrecisionXfiCall from MakeFunctionCall
 * reads the attribute when the function is evaluated.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class PrecisionXfi : ExtensionFunctionDefinition
{
	public override QName FunctionName
	{
		get
		{
			return new QName("http://www.xbrl.org/2008/function/instance", "precision");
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
			return 1;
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
		return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_INTEGER), '?');
	}

	public override bool TrustResultType =>
		true;

	public override ExtensionFunctionCall MakeFunctionCall()
	{
		return new PrecisionXfiCall();
	}
}
