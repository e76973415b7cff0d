/*
 * Registers an XPath extension function named context-identifier that takes one optional element
 * and returns at most one element; each call goes to ContextIdentifierXfiCall. That call checks
 * that the argument is an xbrli:context and returns the first xbrli:identifier the descendant axis
 * yields, or the empty sequence otherwise.
 */
using System.Linq;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XPath2Expression.Functions;
/// <summary>
/// Returns the first identifier among the descendants of the given xbrli:context.
/// </summary>
public class ContextIdentifierXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "context-identifier");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[] { new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmNodeKind.Element, '?');
    }
    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new ContextIdentifierXfiCall();
}

public class ContextIdentifierXfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        //先找到context
        XdmNode result = null;
        // A non-node argument, such as an atomic value, also yields the empty sequence.
        if (arguments.Any() == false || arguments[0] is not XdmNode)
            return XdmEmptySequence.Instance;
        // If the argument is no xbrli:context, an empty sequence is returned.
        var c = new[] { (XdmNode)arguments[0] }.Where(n => new QName("http://www.xbrl.org/2003/instance", "context").Equals(n.NodeName)).GetEnumerator();
        // The filtered array holds at most one node, so this loop runs once or not at all.
        while(c.MoveNext())
        {
            var id = ((XdmNode)c.Current).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
            if(id.MoveNext())
                result=(XdmNode)id.Current;
        }
        // The cast gives both operands of ?? the common type XdmValue.
        return result ?? (XdmValue)XdmEmptySequence.Instance;
    }
}
