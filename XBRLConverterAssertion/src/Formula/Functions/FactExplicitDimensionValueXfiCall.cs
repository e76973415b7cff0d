/*
 * Finds the explicit member that a fact's context gives for one dimension. Call reads the fact's
 * contextRef and finds the matching xbrli:context among the children of the dynamic context item.
 * It then scans that context's xbrldi:explicitMember descendants for one whose dimension attribute
 * matches the second argument, and returns that member's text.
 */
using System.Xml;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

public class FactExplicitDimensionValueXfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        string value = null;

        XdmNode nodeA;

        // The dimension is compared as text with each member's dimension attribute, so the
        // prefixes must agree.
        var dimension = arguments.Length > 1 ? arguments[1].ToString() : null;

        if (arguments.Any())
        {
            var attributesFact = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            var idA = "";
            while (attributesFact.MoveNext())
            {
                var attribute = (XdmNode)attributesFact.Current;
                if (attribute.NodeType == XmlNodeType.Attribute && attribute.NodeName.LocalName.Equals("contextRef"))
                {
                    idA = attribute.StringValue;
                    break;
                }
            }

            // Only children of the context item are searched, so the context item must be the
            // element that holds the contexts; the first context with a matching id wins.
            var contextsBegin = ((XdmNode) context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName(
                "http://www.xbrl.org/2003/instance", "context"));
            System.Collections.IEnumerator expamE = null;
            while (contextsBegin.MoveNext())
            {
                var begind = (XdmNode)contextsBegin.Current;
                var ctxAttribute = begind.EnumerateAxis(XdmAxis.Attribute);
                while (ctxAttribute.MoveNext())
                {
                    var att = (XdmNode)ctxAttribute.Current;
                    if (att.NodeName.LocalName.Equals("id") && att.StringValue == idA)
                    {
                        expamE = begind.EnumerateAxis(XdmAxis.Descendant, new QName(
                            "http://xbrl.org/2006/xbrldi", "explicitMember"));
                        break;
                    }
                }

                // A non-null expamE is the only signal that a context was found, and it ends the
                // outer search.
                if (expamE != null)
                {
                    break;
                }
            }

            // If no context matched, the enumerator stays null and the result is the empty sequence.
            while (expamE != null && expamE.MoveNext())
            {
                nodeA = (XdmNode)expamE.Current;
                var attributesExpamE = nodeA.EnumerateAxis(XdmAxis.Attribute);
                while (attributesExpamE.MoveNext())
                {
                    var attribute = (XdmNode)attributesExpamE.Current;
                    if (attribute.NodeName.LocalName.Equals("dimension") && attribute.StringValue == dimension)
                    {
                        // This break leaves only the attribute loop, so scanning continues; if
                        // several members match, the last one's text is kept.
                        value = nodeA.StringValue;
                        break;
                    }
                }

            }

            // The empty sequence is returned when no member matches.
            if (value == null)
                return XdmEmptySequence.Instance;
            return new XdmAtomicValue(value);


        }
        else
        {
            return XdmEmptySequence.Instance;
        }
    }
}
