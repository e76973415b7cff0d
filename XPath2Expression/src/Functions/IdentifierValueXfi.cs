/*
 * Registers identifier-value in the XBRL instance function namespace as an extension function that
 * takes exactly one argument. MakeFunctionCall hands out a new IdentifierValueXfiCall to compute
 * each result.
 */
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class IdentifierValueXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "identifier-value");
        public override int MinimumNumberOfArguments => 1;
        public override int MaximumNumberOfArguments => 1;
        /// <summary>
        /// The argument may be zero or one element node, so an empty argument is accepted and
        /// passed through to the call.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        {
          new XdmSequenceType(XdmNodeKind.Element, '?')
        };

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The result is an optional xs:string, matching the call's string value or empty
            // sequence.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType => true;

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierValueXfiCall();
        }
    }
}
