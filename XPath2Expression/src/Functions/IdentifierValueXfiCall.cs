/*
 * Returns the string value of the argument element, which is the concatenated text of its
 * descendant text nodes, or the empty sequence when the argument is missing or empty.
 */
using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class IdentifierValueXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            return arguments.Any<XdmValue>() && !(arguments[0] is XdmEmptySequence) ? new XdmAtomicValue(((XdmNode)arguments[0]).StringValue) : XdmEmptySequence.Instance;
        }
    }
}
