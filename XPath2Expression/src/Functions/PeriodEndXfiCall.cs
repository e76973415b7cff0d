/*
 * Returns the end of a period element as a date-time. It takes the text of the first child element
 * named endDate or instant, matched by local name in any namespace, and parses it with
 * DateTime.TryParse. A missing or empty argument gives the empty sequence, and a period with
 * neither child, such as a forever period, raises XfiException.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class PeriodEndXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            string dateStr = null;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            IEnumerator enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child);
            while (enumerator.MoveNext())
            {
                XdmNode current = (XdmNode)enumerator.Current;
                if (current.NodeType == XmlNodeType.Element)
                {
                    string localName = current.NodeName.LocalName;
                    // An instant period's end is its instant, and the break keeps whichever of the
                    // two is found first.
                    if (localName == "endDate" || localName == "instant")
                    {
                        dateStr = current.StringValue;
                        break;
                    }
                }
            }
            if (dateStr == null)
            {
                throw new XfiException("error xfie:PeriodIsForever");
            }
            XdmAtomicValue xdmAtomicValue = (XdmAtomicValue)null;
            DateTime result;
            if (DateTime.TryParse(dateStr, out result))
                xdmAtomicValue = new XdmAtomicValue(result);
            return xdmAtomicValue;
        }
    }
}
