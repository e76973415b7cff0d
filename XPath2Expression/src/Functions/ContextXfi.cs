/*
 * Implements xfi:context, which maps a fact element to the xbrli:context it refers to. Call first
 * reads the fact's contextRef attribute. It then scans the xbrli:context children of the dynamic
 * context item for one whose id attribute equals that value. The definition class fixes the name,
 * exactly one optional-element argument and the optional-element result, and MakeFunctionCall
 * creates the call object. The lookup therefore depends on the evaluation's context item being the
 * node that holds the contexts, such as the instance root.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class ContextXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "context");
            }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 1; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextXfiCall();
        }
    }

    public class ContextXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when no context matches.
            XdmNode? returnValue = null;

            // Non-node arguments, including the empty sequence, return the empty sequence before
            // any cast.
            if (!arguments.Any() || !(arguments[0] is XdmNode))
            {
                return XdmEmptySequence.Instance;
            }

            var attributeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            string contextRef = "";
            // Attributes are matched by local name alone, so a contextRef in any namespace counts,
            // and the first one found stops the scan.
            while (attributeEnumerator.MoveNext())
            {
                XdmNode attributeNode = (XdmNode)attributeEnumerator.Current;
                if (attributeNode.NodeType == System.Xml.XmlNodeType.Attribute)
                {
                    if (attributeNode.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = attributeNode.StringValue;
                        break;
                    }
                }
            }

            // The context item is cast to XdmNode, and only its direct xbrli:context children are
            // examined. For example, a fact with contextRef="c2" checked against contexts with ids
            // c1 and c2 returns the second context.
            var nodeEnumerator = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            while (nodeEnumerator.MoveNext())
            {
                XdmNode contextNode = (XdmNode)nodeEnumerator.Current;
                var contextAttributeEnumerator = contextNode.EnumerateAxis(XdmAxis.Attribute);
                while (contextAttributeEnumerator.MoveNext())
                {
                    XdmNode contextAttributeNode = (XdmNode)contextAttributeEnumerator.Current;
                    if (contextAttributeNode.NodeName.LocalName.Equals("id"))
                    {
                        if (contextAttributeNode.StringValue == contextRef)
                        {
                            returnValue = contextNode;
                            // This break leaves only the attribute loop. The outer loop keeps
                            // scanning, so a later context with the same id would replace the
                            // result.
                            break;
                        }
                    }
                }
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
