using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

/// <summary>
/// Declares the u-equal function, which takes two optional element arguments and returns an optional
/// boolean.
/// </summary>
public class UEqualXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "u-equal");
    public override int MinimumNumberOfArguments => 2;
    public override int MaximumNumberOfArguments => 2;
    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        { new(XdmNodeKind.Element, '?'), new(XdmNodeKind.Element, '?') };

    public override  XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes) =>
        new (XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');

    /// <summary>
    /// The engine relies on the declared boolean result type.
    /// </summary>
    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new UEqualXfiCall();
}
