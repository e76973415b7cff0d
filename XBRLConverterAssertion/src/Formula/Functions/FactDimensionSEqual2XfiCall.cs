/*
 * Decides whether two facts carry the same explicit member for one dimension. Call finds each
 * fact's context through GetContextOfItem, collects the xbrldi:explicitMember elements below that
 * context, and picks the one for the requested dimension with GetDimension. Both lookups require
 * the dynamic context item to be the element whose children are the xbrli:context elements.
 */
using System.Xml;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

public class FactDimensionSequal2XfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        XdmNode dim1, dim2;

        // The dimension is the text form of the third argument; it is later matched as plain text,
        // prefix included, against each member's dimension attribute.
        var dimension = arguments.Length > 2 ? arguments[2].ToString() : null;

        if (arguments.Length > 2)
        {
            var node1 = (XdmNode) arguments[0];
            var expamE = GetContextOfItem(context, node1).EnumerateAxis(XdmAxis.Descendant, new QName(
                "http://xbrl.org/2006/xbrldi", "explicitMember"));
            dim1 = GetDimension(dimension, expamE);

            var node2 = (XdmNode) arguments[1];
            expamE = GetContextOfItem(context, node2).EnumerateAxis(XdmAxis.Descendant, new QName(
                "http://xbrl.org/2006/xbrldi", "explicitMember"));
            dim2 = GetDimension(dimension, expamE);

            // When both facts lack the dimension, both take the default member and are equal.
            // When only one lacks it, the result is false.
            if (dim1 is null && dim2 is null)
            {
                return new XdmAtomicValue(true);
            }
            if (dim1 is not null && dim2 is not null)
            {

                // Members are compared by their text content: with dimension d:Region, members
                // d:North and d:North give true, while d:North and d:South give false.
                if (dim1.StringValue == dim2.StringValue)
                {
                    return new XdmAtomicValue(true);
                }
                else
                {
                    return new XdmAtomicValue(false);
                }


            }
            else
            {
                return new XdmAtomicValue(false);
            }
        }
        else
        {
            return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// Walks the member enumerator and returns the first element that has an attribute with local
    /// name dimension whose text equals the requested dimension. It returns null when nothing
    /// matches or the enumerator is null.
    /// </summary>
    private static XdmNode GetDimension(string dimension, System.Collections.IEnumerator explicitDimensionElements)
    {
        while (explicitDimensionElements != null && explicitDimensionElements.MoveNext())
        {
            var xdmNode1 = (XdmNode)explicitDimensionElements.Current;
            var node1Dimension = xdmNode1.EnumerateAxis(XdmAxis.Attribute);
            while (node1Dimension.MoveNext())
            {
                var att = (XdmNode)node1Dimension.Current;
                if (att.NodeName.LocalName.Equals("dimension") &&  att.StringValue == dimension)
                {
                    return xdmNode1;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the first attribute with local name contextRef from the fact. It then scans the
    /// xbrli:context children of the dynamic context item and returns the first one whose id
    /// attribute equals that value, or null when none does.
    /// </summary>
    private static XdmNode GetContextOfItem(DynamicContext context, XdmNode item1)
    {
        var attributes = item1.EnumerateAxis(XdmAxis.Attribute);
        var idA = "";
        while (attributes.MoveNext())
        {
            var attribute = (XdmNode)attributes.Current;
            if (attribute.NodeType == XmlNodeType.Attribute && attribute.NodeName.LocalName.Equals("contextRef"))
            {
                idA = attribute.StringValue;
                break;
            }
        }

        var contexts = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child,
            new QName("http://www.xbrl.org/2003/instance", "context"));
        while (contexts.MoveNext())
        {
            var begind = (XdmNode)contexts.Current;
            var attContext = begind.EnumerateAxis(XdmAxis.Attribute);
            while (attContext.MoveNext())
            {
                var att = (XdmNode)attContext.Current;
                if (att.NodeName.LocalName.Equals("id") && att.StringValue == idA)
                {
                    return begind;
                }
            }
        }

        return null;
    }
}
