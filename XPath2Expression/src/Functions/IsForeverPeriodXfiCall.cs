/*
 * Returns true when the period element argument has a forever child in the 2003 instance namespace
 * and false otherwise. A missing or empty argument yields the empty sequence.
 */
using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class IsForeverPeriodXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            bool flag = false;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            if (((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever")).MoveNext())
                flag = true;
            return new XdmAtomicValue(flag);
        }
    }
}
