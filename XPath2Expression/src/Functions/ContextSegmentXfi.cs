/*
 * Registers xfi:context-segment, which returns an xbrli:segment element lying anywhere below the
 * context element passed as its one argument. The definition supplies the name, an arity of
 * exactly one and optional-element types, and each call goes through a new ContextSegmentXfiCall.
 * In XBRL the segment sits inside xbrli:entity rather than directly under the context, which is
 * why a descendant search is used instead of a child search.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class ContextSegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "context-segment");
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
            return new ContextSegmentXfiCall();
        }
    }

    public class ContextSegmentXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when no xbrli:segment is found below the
            // argument.
            XdmNode returnValue = null;

            // An empty argument returns at once, before the cast to XdmNode below.
            if (!arguments.Any() || arguments[0] is XdmEmptySequence)
            {
                return XdmEmptySequence.Instance;
            }

            var nodeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "segment"));
            // Every match overwrites the previous one, so with several segments the last in
            // document order is returned.
            while (nodeEnumerator.MoveNext())
            {
                returnValue = (XdmNode)nodeEnumerator.Current;
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
