/*
 * Answers is-start-end-period for one optional period element, giving the empty sequence for an
 * absent or empty argument and otherwise an xs:boolean.
 */
using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    /// <summary>
    /// Unlike is-duration-period, a forever child does not count; both startDate and endDate are
    /// required.
    /// </summary>
    public class IsStartEndPeriodXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            bool flag = false;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            XdmNode xdmNode = (XdmNode)arguments[0];
            // Each check only asks whether a first child exists, so a period with a startDate but
            // no endDate yields false.
            if (xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate")).MoveNext() && xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate")).MoveNext())
                flag = true;
            return new XdmAtomicValue(flag);
        }
    }
}
