/*
 * Implements xfi:identical-nodes, which compares two node sequences and returns a boolean. The
 * definition class requires exactly two arguments, each a sequence of zero or more elements. Call
 * decides the result with a length check followed by a membership test.
 */
using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class IdenticalNodesXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "identical-nodes");
            }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 2; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 2; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '*'), new XdmSequenceType(XdmNodeKind.Element, '*') };
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdenticalNodesXfiCall();
        }
    }

    public class IdenticalNodesXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // With no arguments at all, the empty sequence is returned instead of a boolean.
            if (!arguments.Any())
            {
                return XdmEmptySequence.Instance;
            }

            XdmValue arg1xdmvalue = arguments[0];
            // Index 1 holds the second sequence; the declaration requires two arguments.
            XdmValue arg2xdmvalue = arguments[1];
            // Sequences of different length are never identical. For example, one node against two
            // returns false without the nodes being examined.
            if (arg1xdmvalue.Count != arg2xdmvalue.Count)
            {
                return new XdmAtomicValue(false);
            }

            // Each item of the first sequence must appear in the second, tested with Contains on
            // the second sequence's list. For example, (a, b) against (b, a) is true, because
            // order is not checked.
            foreach (XdmItem item in arg1xdmvalue.GetList())
            {
                if (!arg2xdmvalue.GetList().Contains(item)) { return new XdmAtomicValue(false); }
            }

            // Two empty sequences pass both checks and give true.
            return new XdmAtomicValue(true);
        }
    }
}
