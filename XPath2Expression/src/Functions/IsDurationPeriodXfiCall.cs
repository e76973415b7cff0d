/*
 * Tests whether the period element passed in describes a duration and returns a boolean, or the
 * empty sequence for a missing or empty argument.
 */
using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class IsDurationPeriodXfiCall:ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            bool flag = false;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            XdmNode xdmNode = (XdmNode)arguments[0];
            // && binds tighter than ||, so this reads as (startDate and endDate) or forever. A
            // period with only startDate gives false, and one with a forever child gives true.
            if (xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate")).MoveNext() && xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate")).MoveNext() || xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever")).MoveNext())
                flag = true;
            return new XdmAtomicValue(flag);
        }
    }
}
