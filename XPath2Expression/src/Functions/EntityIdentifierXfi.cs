/*
 * Implements xfi:entity-identifier, which returns the xbrli:identifier child of the entity element
 * passed as the single argument. The definition class declares the name, an arity of one, and
 * optional-element argument and result types. MakeFunctionCall supplies an EntityIdentifierXfiCall
 * to do the lookup.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class EntityIdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "entity-identifier");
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
            return new EntityIdentifierXfiCall();
        }
    }

    public class EntityIdentifierXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when the entity has no xbrli:identifier child.
            XdmNode returnValue = null;

            // Anything that is not a node, such as the empty sequence, gives the empty sequence.
            if (!arguments.Any() || !(arguments[0] is XdmNode))
            {
                return XdmEmptySequence.Instance;
            }

            // Only direct children are searched, so the argument has to be the xbrli:entity
            // element itself, not the context above it.
            var nodeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "identifier"));
            // Each match overwrites the previous one, so with more than one identifier child the
            // last one is kept.
            while (nodeEnumerator.MoveNext())
            {
                returnValue = (XdmNode)nodeEnumerator.Current;
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
