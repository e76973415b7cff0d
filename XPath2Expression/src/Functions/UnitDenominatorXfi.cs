/*
 * Declares xfi:unit-denominator in the XBRL instance function namespace, with exactly one argument
 * that is an optional element and an optional element as result. Each evaluation is delegated to a
 * new UnitDenominatorXfiCall created by MakeFunctionCall.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class UnitDenominatorXfi : ExtensionFunctionDefinition
{
	public override QName FunctionName
	{
		get
		{
			return new QName("http://www.xbrl.org/2008/function/instance", "unit-denominator");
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
		return new XdmSequenceType(XdmNodeKind.Element, '?');
	}

	public override bool TrustResultType =>
		true;

	public override ExtensionFunctionCall MakeFunctionCall()
	{
		return new UnitDenominatorXfiCall();
	}
}
