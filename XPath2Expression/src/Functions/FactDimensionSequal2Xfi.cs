/*
 * Implements xfi:fact-dimension-s-equal2, which reports whether two facts carry the same member
 * for a given explicit dimension. For each fact, GetContextOfItem resolves the fact's contextRef
 * to an xbrli:context child of the dynamic context item. GetDimension then searches that context's
 * xbrldi:explicitMember descendants for the member that names the dimension. Call compares the two
 * members' string values, and treats the dimension being absent from both facts as equality.
 * ParseElement separately builds an XElement from an XML fragment using a namespace manager
 * supplied by the caller.
 */
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;

#pragma warning disable IDE0060 // Remove unused parameter

namespace XPath2Expression.Functions
{
    public class FactDimensionSequal2Xfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "fact-dimension-s-equal2");
            }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            // The arity accepts one to three arguments, so shorter calls pass the registration
            // check and then reach the length guard in Call.
            get { return 3; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                // The arguments are fact 1, fact 2 and the dimension QName. Call reads indexes 0
                // to 2 only when all three are present.
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?'),
                new XdmSequenceType(XdmNodeKind.Element, '?'),
                new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?')};
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The result is a boolean, or the empty sequence when an argument is missing or either
            // fact is empty.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new FactDimensionSequal2XfiCall();
        }
    }

    public class FactDimensionSequal2XfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // A call with fewer than three arguments returns empty. The dimension is compared as
            // text against the dimension attribute, so its string form must match the attribute
            // literally, prefix included.
            if (arguments.Length < 3 || arguments[0] is XdmEmptySequence || arguments[1] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            string dimension = ((object)arguments[2]).ToString();
            {
                var item1 = (XdmNode)arguments[0];
                // If a fact's context is not found, the null-conditional call passes a null
                // enumerator to GetDimension, which then reports no member. That fact is then
                // handled like one whose context lacks the dimension.
                var explicitDimensionElements = GetContextOfItem(context, item1)?.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                // Each fact gets its own fresh enumerator, because GetDimension consumes the one
                // it is given.
                var dimensionXdmNode = GetDimension(dimension, explicitDimensionElements);

                var item2 = (XdmNode)arguments[1];
                var explicitDimensionElementsItem2 = GetContextOfItem(context, item2)?.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                var dimensionItem2 = GetDimension(dimension, explicitDimensionElementsItem2);
                // When both contexts lack the dimension, both take the default member and are
                // equal. When only one lacks it, the result is false.
                if (dimensionXdmNode == null && dimensionItem2 == null)
                {
                    return new XdmAtomicValue(true);
                }
                if (dimensionXdmNode == null || dimensionItem2 == null)
                {
                    return new XdmAtomicValue(false);
                }

                // Members are compared by their string value, which is the element text. For
                // example, dim:North in both contexts gives true, while dim:North against
                // dim:South gives false.
                if (!(dimensionXdmNode.StringValue == dimensionItem2.StringValue))
                {
                    return new XdmAtomicValue(false);
                }

                return new XdmAtomicValue(true);
            }
        }

        /// <summary>
        /// Walks the given explicitMember enumerator and returns the first element whose dimension
        /// attribute, matched by local name, equals the dimension text. A null enumerator, or no
        /// match, returns null.
        /// </summary>
        private static XdmNode? GetDimension(string dimension, System.Collections.IEnumerator? explicitDimensionElements)
        {
            while (explicitDimensionElements != null && explicitDimensionElements.MoveNext())
            {
                var dimensionXdmNode = (XdmNode)explicitDimensionElements.Current;
                var dimensionAttributes = dimensionXdmNode.EnumerateAxis(XdmAxis.Attribute);
                while (dimensionAttributes.MoveNext())
                {
                    XdmNode dimensionXdmAttributeNode = (XdmNode)dimensionAttributes.Current;
                    if (dimensionXdmAttributeNode.NodeName.LocalName.Equals("dimension") && dimensionXdmAttributeNode.StringValue == dimension)
                    {
                        return dimensionXdmNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the fact's first contextRef attribute and returns the first xbrli:context child of
        /// the dynamic context item whose id equals it, or null if none does. The context item is
        /// cast to XdmNode, so it must be the node whose children are the contexts.
        /// </summary>
        private static XdmNode? GetContextOfItem(DynamicContext context, XdmNode item1)
        {
            var item1AttributeEnumerator = item1.EnumerateAxis(XdmAxis.Attribute);
            string item1ContextRef = "";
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



            var nodeEnumerator = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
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
                            return fact1Node;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Parses strXml as an element fragment, resolving its prefixes through the namespaces in
        /// mngr, and returns it as an XElement. XElement.Load throws if the text is not well-formed
        /// XML.
        /// </summary>
        public static XElement? ParseElement(string strXml, XmlNamespaceManager mngr)
        {
            var parserContext = new XmlParserContext(null, mngr, null, XmlSpace.None);
            return XElement.Load(new XmlTextReader(strXml, XmlNodeType.Element, parserContext));
        }
    }


}
#pragma warning restore IDE0060 // Remove unused parameter
