/*
 * Returns the instant of a period element as a date-time value. It takes the first instant child
 * in the 2003 instance namespace and parses its text with DateTime.TryParse. A missing or empty
 * argument yields the empty sequence, and a duration or forever period raises XfiException.
 */
using System;
using System.Collections;
using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class PeriodInstantXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            string str = null;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            // Only instant children in the 2003 instance namespace are found, unlike the
            // period-end call, which matches local names in any namespace.
            IEnumerator enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));
            if (enumerator == null || !enumerator.MoveNext())
            {
                throw new XfiException("error xfie:PeriodIsNotInstant");
            }
            // With no instant child, the PeriodIsNotInstant error is raised.
            str = ((XdmNode)enumerator.Current).StringValue;
            XdmAtomicValue xdmAtomicValue = (XdmAtomicValue)null;
            DateTime result;
            if (DateTime.TryParse(str, out result))
                xdmAtomicValue = new XdmAtomicValue(result);
            return xdmAtomicValue;
        }
    }
}
