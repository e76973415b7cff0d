/*
 * Looks up the identifier element that belongs to a fact. The contextRef attribute of the argument
 * element names a context, and the dynamic context item is scanned for child context elements in
 * the 2003 instance namespace whose id equals that name. The first identifier descendant of the
 * match is returned. A missing or empty argument, no matching context, or a match without an
 * identifier all give the empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class IdentifierXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null when no matching context or identifier is found.
            XdmNode node = null;
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            var enumerator1 = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            string str1 = "";
            while (enumerator1.MoveNext())
            {
                XdmNode current = (XdmNode)enumerator1.Current;
                // The break keeps the first contextRef attribute found.
                if (current.NodeType == XmlNodeType.Attribute && current.NodeName.LocalName == "contextRef")
                {
                    str1 = current.StringValue;
                    break;
                }
            }
            // The dynamic context item is cast to a node, so this call needs a node as context
            // item, and only its direct context children are searched.
            IEnumerator enumerator2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            while (enumerator2.MoveNext())
            {
                XdmNode current1 = (XdmNode)enumerator2.Current;
                var enumerator3 = current1.EnumerateAxis(XdmAxis.Attribute);
                while (enumerator3.MoveNext())
                {
                    XdmNode current2 = (XdmNode)enumerator3.Current;
                    if (current2.NodeName.LocalName == "id" && current2.StringValue == str1)
                    {
                        // The descendant axis finds an identifier nested at any depth inside the
                        // matched context.
                        IEnumerator enumerator4 = current1.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                        if (enumerator4.MoveNext())
                        {
                            node = (XdmNode)enumerator4.Current;
                            break;
                        }
                        break;
                    }
                }
            }
            if (node == null)
                return XdmEmptySequence.Instance;
            return node;
        }
    }
}
