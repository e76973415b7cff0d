/*
 * Registers xfi:context-scenario, which returns an xbrli:scenario element found under the context
 * element passed as its single argument. The definition class fixes the name, exactly one
 * optional-element argument and an optional-element result. MakeFunctionCall creates the
 * ContextScenarioXfiCall that does the search when the function is called.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class ContextScenarioXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "context-scenario");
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
            return new ContextScenarioXfiCall();
        }
    }

    public class ContextScenarioXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when no xbrli:scenario is found anywhere
            // below the argument.
            XdmNode returnValue = null;

            // Any argument that is not a node, including the empty sequence, yields the empty
            // sequence before the cast to XdmNode.
            if (!arguments.Any() || !(arguments[0] is XdmNode))
            {
                return XdmEmptySequence.Instance;
            }

            // The descendant axis is used, so a scenario nested at any depth qualifies, not only a
            // direct child.
            var nodeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "scenario"));
            // The loop runs to the end and each match overwrites the last, so when several
            // scenarios exist the last one in document order is returned.
            while (nodeEnumerator.MoveNext())
            {
                returnValue = (XdmNode)nodeEnumerator.Current;
            }

            return returnValue != null ? (XdmValue)returnValue : XdmEmptySequence.Instance;
        }
    }
}
