/*
 * Collects the direct child elements of the argument that carry a contextRef attribute with no
 * namespace, keeping document order, and returns them as one sequence. A missing or empty argument
 * gives the empty sequence, and an element with no such children gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class ItemsInInstanceXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            var enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child);
            var xdmNodeList = new List<XdmNode>();
            while (enumerator.MoveNext())
            {
                XdmNode current = (XdmNode)enumerator.Current;
                // Only immediate children are checked, so elements nested deeper are not returned
                // even when they have contextRef.
                if (current.NodeType == XmlNodeType.Element && current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
                    xdmNodeList.Add(current);
            }
            return new XdmValue(xdmNodeList);
        }
    }
}
