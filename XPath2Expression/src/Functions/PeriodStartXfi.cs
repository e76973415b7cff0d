/*
 * Declares the xfi:period-start function in the XBRL instance function namespace, taking exactly
 * one argument that is an optional element. Each evaluation gets a new PeriodStartXfiCall from
 * MakeFunctionCall, and the declared result is at most one item of any type.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class PeriodStartXfi : ExtensionFunctionDefinition
{
	public override QName FunctionName
	{
		get
		{
			return new QName("http://www.xbrl.org/2008/function/instance", "period-start");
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
		return new XdmSequenceType(XdmAnyItemType.Instance, '?');
	}

	public override bool TrustResultType =>
		true;

	public override ExtensionFunctionCall MakeFunctionCall()
	{
		return new PeriodStartXfiCall();
	}
}
