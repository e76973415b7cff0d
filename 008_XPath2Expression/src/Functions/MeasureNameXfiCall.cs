using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    /// <summary>
    /// Wraps the measure element's text as an atomic value; no prefix is resolved against
    /// namespaces here.
    /// </summary>
    public class MeasureNameXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            return !arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence ? (XdmValue)XdmEmptySequence.Instance : (XdmValue)new XdmAtomicValue(((XdmItem)(XdmNode)arguments[0]).StringValue);
        }
    }
}
