/*
 * Implements xfi:fact-explicit-dimension-value, which returns the member of a named explicit
 * dimension in a fact's context. Call reads the fact's contextRef and finds the xbrli:context
 * child of the dynamic context item with that id. It then scans that context's
 * xbrldi:explicitMember descendants for one whose dimension attribute text equals the second
 * argument, and returns that member's text. The definition class allows one or two arguments,
 * declares the fact as an optional element and the dimension as an optional string, and declares
 * an optional QName result.
 */
using System.Xml;
using XPathParser.Api;

#pragma warning disable IDE0060 // Remove unused parameter

namespace XPath2Expression.Functions
{
    public class FactExplicitDimensionValueXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "fact-explicit-dimension-value");
            }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 2; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?'),
                new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?')};
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new FactExplicitDimensionValueXfiCall();
        }
    }

    public class FactExplicitDimensionValueXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            string? returnValue = null;

            bool any = arguments.Any();
            // Without a second argument no member matches. Its string form is matched literally
            // against the dimension attribute text.
            string dimension = arguments.Length > 1 ? ((object)arguments[1]).ToString() : null;
            // An empty first argument returns before the fact is cast to a node.
            if (!any || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            var item1AttributeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            string item1ContextRef = "";
            // The first attribute whose local name is contextRef selects the context, whatever its
            // namespace.
            while (item1AttributeEnumerator.MoveNext())
            {
                XdmNode item1AttributeNode = (XdmNode)item1AttributeEnumerator.Current;
                if (item1AttributeNode.NodeType == XmlNodeType.Attribute)
                {
                    if (item1AttributeNode.NodeName.LocalName.Equals("contextRef"))
                    {
                        item1ContextRef = item1AttributeNode.StringValue;
                        break;
                    }
                }
            }

            // The context item is cast to XdmNode and must hold the xbrli:context elements as its
            // children.
            var nodeEnumerator = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            System.Collections.IEnumerator? explicitDimensionElements = null;
            while (nodeEnumerator.MoveNext())
            {
                XdmNode fact1Node = (XdmNode)nodeEnumerator.Current;
                var contextAttributeEnumerator = fact1Node.EnumerateAxis(XdmAxis.Attribute);
                while (contextAttributeEnumerator.MoveNext())
                {
                    XdmNode fact1Contextttr = (XdmNode)contextAttributeEnumerator.Current;
                    if (fact1Contextttr.NodeName.LocalName.Equals("id"))
                    {
                        if (fact1Contextttr.StringValue == item1ContextRef)
                        {
                            explicitDimensionElements = fact1Node.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                            break;
                        }
                    }
                }
                // The enumerator is set only on a match, so this ends the outer search at the
                // first context whose id equals the reference.
                if (explicitDimensionElements != null)
                {
                    break;
                }
            }

            // The inner break ends only the attribute loop, so every member is still visited, and
            // a later member with the same dimension replaces an earlier value.
            while (explicitDimensionElements != null && explicitDimensionElements.MoveNext())
            {
                XdmNode explicitMember = (XdmNode)explicitDimensionElements.Current;
                var dimensionAttributes = explicitMember.EnumerateAxis(XdmAxis.Attribute);
                while (dimensionAttributes.MoveNext())
                {
                    XdmNode dimensionXdmAttributeNode = (XdmNode)dimensionAttributes.Current;
                    if (dimensionXdmAttributeNode.NodeName.LocalName.Equals("dimension") && dimensionXdmAttributeNode.StringValue == dimension)
                    {
                        // For example, with dimension dim:Region and the member element with
                        // dimension="dim:Region" and text dim:North, the result is the text
                        // dim:North.
                        returnValue = explicitMember.StringValue;
                        break;
                    }
                }
            }

            // The empty sequence is returned when no member matches.
            if (returnValue == null)
                return XdmEmptySequence.Instance;
            return new XdmAtomicValue(returnValue);
        }
    }
}
#pragma warning restore IDE0060 // Remove unused parameter
