/*
 * Reads the scheme attribute of the element given as the only argument and wraps its value as an
 * atomic string. A missing or empty argument yields the empty sequence.
 */
using System;
using System.Collections;
using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class IdentifierSchemeXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            string str1 = null;
            if (!arguments.Any<XdmValue>() || arguments[0].Count == 0)
                return XdmEmptySequence.Instance;
            IEnumerator enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            while (enumerator.MoveNext())
            {
                XdmNode current = (XdmNode)enumerator.Current;
                // Attributes are compared by local name alone, so a scheme attribute in any
                // namespace counts, and with no break the last match read is kept.
                if (current.NodeName.LocalName == "scheme")
                    str1 = current.StringValue;
            }
            return new XdmAtomicValue(str1);
        }
    }
}
