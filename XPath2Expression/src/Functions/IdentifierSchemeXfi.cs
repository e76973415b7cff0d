/*
 * Registers identifier-scheme in the XBRL instance function namespace as an extension function
 * that takes exactly one argument. MakeFunctionCall creates the IdentifierSchemeXfiCall that does
 * the per-call work.
 */
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    public class IdentifierSchemeXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "identifier-scheme");
        public override int MinimumNumberOfArguments => 1;
        public override int MaximumNumberOfArguments => 1;
        /// <summary>
        /// The '?' occurrence allows zero or one element, so an empty sequence may be passed.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        {
          new XdmSequenceType(XdmNodeKind.Element, '?')
        };

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The result is an optional string because the call returns the empty sequence for an
            // empty argument.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType => true;

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierSchemeXfiCall();
        }
    }
}
