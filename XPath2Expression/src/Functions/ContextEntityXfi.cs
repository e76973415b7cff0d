using XPathParser.Api;
using XPathParser.Hej.om;

namespace XPath2Expression.Functions;
/// <summary>
/// Returns the entity element of the given xbrli:context, or the empty sequence when no argument
/// is given.
/// </summary>
public class ContextEntityXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "context-entity");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[] { new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmNodeKind.Element, '?');
    }
    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new ContextEntityXfiCall();
}

public class ContextEntityXfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        //先找到context
        XdmNode? result = null;
        // An empty argument sequence holds one array entry, so the entry itself is checked too.
        if (arguments.Any() == false || arguments[0] is not XdmNode)
            return XdmEmptySequence.Instance;
        var c = new[] { (XdmNode)arguments[0] }.Where(n => new QName("http://www.xbrl.org/2003/instance", "context").Equals(n.NodeName)).GetEnumerator();
        while (c.MoveNext())
        {
            var entity = ((XdmNode)c.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
            if(entity.MoveNext())
                result = (XdmNode)entity.Current;
        }
        if (result is null)
            return XdmEmptySequence.Instance;
        return result;
    }
}
