using XPathParser.Api;

namespace XPath2Expression.Functions;

/// <summary>
/// Registers xfi:tuples-in-instance; it takes one optional element argument and returns zero or more
/// elements.
/// </summary>
public class TuplesInInstanceXfi : ExtensionFunctionDefinition
{
	public override QName FunctionName
	{
		get
		{
			return new QName("http://www.xbrl.org/2008/function/instance", "tuples-in-instance");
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
		// The call can return several nodes, so zero or more elements are declared.
		return new XdmSequenceType(XdmNodeKind.Element, '*');
	}

	public override bool TrustResultType =>
		true;

	public override ExtensionFunctionCall MakeFunctionCall()
	{
		return new TuplesInInstanceXfiCall();
	}
}
