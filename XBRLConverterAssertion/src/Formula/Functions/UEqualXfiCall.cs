/*
 * Tests whether two sequences of facts are unit-equal. Call rejects sequences of different length
 * and then checks each pair with UEqual. Atomic pairs compare by unwrapped value, while fact
 * elements are compared through the xbrli:unit elements that GetUnit finds for their unitRef.
 * Units are compared by parsing their outer XML and applying XNode.DeepEquals. GetUnit requires
 * the dynamic context item to be the element whose children are the units.
 */
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XBRLConverter.Assertion.Formula.Functions;

public class UEqualXfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        // With no arguments the result is the empty sequence; otherwise both sequences must be
        // present, and two empty sequences give true.
        if (arguments.Any())
        {
            var x = arguments[0];
            var y = arguments[1];
            if (x.Count != y.Count)
            {
                return new XdmAtomicValue(false);
            }

            for (var i = 0; i < x.Count; i++)
            {
                var item1 = x.GetList()[i];
                var item2 = y.GetList()[i];
                // The first unequal pair decides the result, and later pairs are not examined.
                if (!UEqual(item1, item2, context))
                {
                    return new XdmAtomicValue(false);
                }
            }

            return new XdmAtomicValue(true);

        }
        else
        {
            return XdmEmptySequence.Instance;
        }
    }

    private static bool UEqual(XdmItem item1, XdmItem item2, DynamicContext context)
    {
        if (item1.IsAtomic() && !item2.IsAtomic())
        {
            return false;
        }
        else if (!item1.IsAtomic() && item2.IsAtomic())
        {
            return false;
        }
        else
        {
            if (item1.IsAtomic() && item2.IsAtomic())
            {
                GroundedValue x = item1.Unwrap();
                Sequence y = item2.Unwrap();
                if (!x.Equals(y))
                {
                    return false;
                }
            }
            if (!item1.IsAtomic() && !item2.IsAtomic())
            {
                var node1 = (XdmNode) item1.Simplify();
                var node2 = (XdmNode) item2.Simplify();
                // For example, two facts that both have unitRef U1 resolve to the same unit
                // element, whose parsed copies are deeply equal, so the pair is u-equal.
                var x = GetUnit(context, node1);
                var y = GetUnit(context, node2);
                // Items without a unit are u-equal only to each other.
                if (x == null || y == null)
                {
                    return x == null && y == null;
                }
                // One manager serves both parses, so prefixes in the two unit strings resolve the
                // same way.
                var mngr = new XmlNamespaceManager(new NameTable());
                mngr.AddNamespace(node1.NodeName.Prefix, "");
                var xElement1 = ParseElement(x.OuterXml, mngr);
                var xElement2 = ParseElement(y.OuterXml, mngr);
                if (!XNode.DeepEquals(xElement1, xElement2))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Takes the value of the fact's unitRef attribute in no namespace. It then returns the first
    /// xbrli:unit child of the context item whose id equals that value, or null when none does.
    /// </summary>
    private static XdmNode GetUnit(DynamicContext context, XdmNode nodeA)
    {
        var attributesUnit = nodeA.EnumerateAxis(XdmAxis.Attribute, new QName(
            "", "unitRef"));
        string idA = "";
        while (attributesUnit.MoveNext())
        {
            var attribute = (XdmNode)attributesUnit.Current;
            if (attribute.NodeType == XmlNodeType.Attribute && attribute.NodeName.LocalName.Equals("unitRef"))
            {
                idA = attribute.StringValue;
                break;
            }
        }
        
        var unit = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName(
            "http://www.xbrl.org/2003/instance", "unit"));
        while (unit.MoveNext())
        {
            var begind = (XdmNode)unit.Current;
            var attUnit = begind.EnumerateAxis(XdmAxis.Attribute);
            while (attUnit.MoveNext())
            {
                var att = (XdmNode)attUnit.Current;
                if (att.NodeName.LocalName.Equals("id") && att.StringValue == idA)
                {
                    return begind;
                }
            }
        }

        return null;

    } 
    
    /// <summary>
    /// Works like the fragment parser in SEqualXfiCall: prefixes in the text resolve through the
    /// supplied namespace manager.
    /// </summary>
    public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
    {
        var context = new XmlParserContext(null, mngr, null, XmlSpace.None);
        var reader = new XmlTextReader(strXml, XmlNodeType.Element, context);
        return XElement.Load(reader);
    }
}
