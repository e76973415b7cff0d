/*
 * Declares fact-dimension-s-equal2 in the XBRL function-instance namespace, with two optional fact
 * elements and an optional dimension QName in and an optional boolean out. One argument is
 * accepted, but the call class made here returns an empty sequence unless all three are given.
 */
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;
public class FactDimensionSequal2Xfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "fact-dimension-s-equal2");
    public override int MinimumNumberOfArguments => 1;
    public override int MaximumNumberOfArguments => 3;
    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        { new(XdmNodeKind.Element, '?'), new(XdmNodeKind.Element, '?'),
            new (XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?')};

    public override  XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes) =>
        new (XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new FactDimensionSequal2XfiCall();
}
