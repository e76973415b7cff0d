/*
 * Implements xfi:entity-segment, which returns the xbrli:segment child of the entity element
 * passed as the only argument. The definition fixes the name, the arity of one and the
 * optional-element types, and each call runs through a new EntitySegmentXfiCall.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class EntitySegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "entity-segment");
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
            return new EntitySegmentXfiCall();
        }
    }

    public class EntitySegmentXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when no xbrli:segment child exists.
            XdmNode returnValue = null;

            // A non-node argument, including the empty sequence, returns the empty sequence before
            // the cast.
            if (!arguments.Any() || !(arguments[0] is XdmNode))
            {
                return XdmEmptySequence.Instance;
            }

            // Unlike the context-segment search, this looks at direct children only. Passing a
            // context element therefore finds nothing, because its segment sits one level lower,
            // inside the entity.
            var nodeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "segment"));
            // If several segment children exist, the last one in document order is returned.
            while (nodeEnumerator.MoveNext())
            {
                returnValue = (XdmNode)nodeEnumerator.Current;
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
