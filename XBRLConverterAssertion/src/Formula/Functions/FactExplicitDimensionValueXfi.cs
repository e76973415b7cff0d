/*
 * Declares fact-explicit-dimension-value in the XBRL function-instance namespace, taking an
 * optional fact element and an optional dimension string and declaring an optional xs:QName
 * result; the lookup itself is done by the FactExplicitDimensionValueXfiCall that MakeFunctionCall
 * returns.
 */
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions
{
    public class FactExplicitDimensionValueXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "fact-explicit-dimension-value");
    public override int MinimumNumberOfArguments => 1;
    public override int MaximumNumberOfArguments => 2;
    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        { new(XdmNodeKind.Element, '?'), new (XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?')};

    public override  XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes) =>
        new (XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new FactExplicitDimensionValueXfiCall();
}
}
