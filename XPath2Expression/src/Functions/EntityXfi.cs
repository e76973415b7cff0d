/*
 * Implements xfi:entity, which goes from a fact element to the xbrli:entity of the context that
 * fact refers to. Call reads the fact's contextRef attribute and walks the xbrli:context children
 * of the dynamic context item looking for a matching id. From that context it takes the first
 * xbrli:entity child. The definition class supplies the name, the single optional-element argument
 * and the optional-element result, and MakeFunctionCall creates the call object. The context item
 * must be the node that holds the contexts as its children.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class EntityXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "entity");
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
            return new EntityXfiCall();
        }
    }

    public class EntityXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when no context matches or the matched
            // context has no entity.
            XdmNode returnValue = null;

            // Non-node arguments return the empty sequence before the fact is cast.
            if (!arguments.Any() || !(arguments[0] is XdmNode))
            {
                return XdmEmptySequence.Instance;
            }

            var attributeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
            string contextRef = "";
            // The first attribute whose local name is contextRef supplies the reference, whatever
            // its namespace.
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
            // checked. For example, a fact with contextRef="c1" checked against contexts c1 and c2
            // yields the entity element inside c1.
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
                            var entityEnumerator = contextNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                            // A matching context without an entity child leaves the result unset.
                            // The break ends only the attribute loop, so the search moves on to
                            // the next context.
                            if (!entityEnumerator.MoveNext())
                            {
                                break;
                            }
                            returnValue = (XdmNode)entityEnumerator.Current;
                            // This break also ends only the attribute loop, so a later context
                            // with the same id would overwrite the entity found here.
                            break;
                        }
                    }
                }
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
