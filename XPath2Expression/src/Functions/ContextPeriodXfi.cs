/*
 * Registers the xfi:context-period extension function and, when it is called, returns the
 * xbrli:period child of the context element passed as its single argument. ContextPeriodXfi
 * supplies the function name, the arity of exactly one, and the optional-element argument and
 * result types. MakeFunctionCall hands out a fresh ContextPeriodXfiCall, whose Call does the
 * lookup on each invocation.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class ContextPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                // The name lives in the XBRL function-instance namespace, so an expression reaches
                // it only through a prefix bound to that namespace.
                return new QName("http://www.xbrl.org/2008/function/instance", "context-period");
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
                // There is one optional element argument, and an empty sequence is allowed; Call
                // maps it to the empty result.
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
            return new ContextPeriodXfiCall();
        }
    }

    public class ContextPeriodXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null, giving the empty sequence, when the context has no xbrli:period child.
            XdmNode returnValue = null;

            // With no argument supplied the result is the empty sequence.
            if (!arguments.Any() || arguments[0] is XdmEmptySequence)
            {
                return XdmEmptySequence.Instance;
            }

            // Only direct children are searched, and the first xbrli:period found is returned even
            // if there are more.
            var nodeEnumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
            if (nodeEnumerator.MoveNext())
            {
                returnValue = (XdmNode)nodeEnumerator.Current;
            }

            return returnValue ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
