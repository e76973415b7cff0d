/*
 * Returns the direct child elements of the argument that have a contextRef attribute with no
 * namespace, in document order, using the same filter as the items-in-instance call. A missing or
 * empty argument gives the empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;
using XPath2Expression.Functions;


namespace XPath2Expression.Functions
{
    public class ItemsInTupleXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            XdmNode xdmNode = (XdmNode)arguments[0];
            var enumerator = xdmNode.EnumerateAxis(XdmAxis.Child);
            var xdmNodeList = new List<XdmNode>();
            while (enumerator.MoveNext())
            {
                XdmNode current = (XdmNode)enumerator.Current;
                // Children without contextRef are skipped and not searched into, so only the first
                // level below the argument is examined.
                if (current.NodeType == XmlNodeType.Element && current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
                    xdmNodeList.Add(current);
            }
            return new XdmValue(xdmNodeList);
        }
    }
}
