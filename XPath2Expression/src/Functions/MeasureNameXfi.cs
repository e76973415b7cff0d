/*
 * Registers measure-name in the XBRL instance function namespace with a single element argument.
 * MakeFunctionCall returns a MeasureNameXfiCall, which resolves the measure element's text to a
 * QName.
 */
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class MeasureNameXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "measure-name");

        public override int MinimumNumberOfArguments => 1;

        public override int MaximumNumberOfArguments => 1;

        public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[1]
        {
            new XdmSequenceType(XdmNodeKind.Element, '?')
        };

        public override XdmSequenceType ResultType(
          XdmSequenceType[] ArgumentTypes)
        {
            // The result is an optional xs:QName: the resolved name, or the empty sequence for an
            // empty argument.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
        }

        public override bool TrustResultType => true;

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new MeasureNameXfiCall();
        }
    }
}
