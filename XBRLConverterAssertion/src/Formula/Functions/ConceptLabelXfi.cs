/*
 * Registers the concept-label XPath extension function in the XBRL function-instance namespace.
 * Its first argument must be an xs:QName, its remaining one to three arguments are strings, and
 * its result is an optional string. Each call object from MakeFunctionCall receives the same DTS
 * object. Evaluation goes through the same shared helper as concept-label-string, so the two
 * definitions differ here only in the declared first-argument type.
 */
using XBRLConverter.Assertion.Taxonomy;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

public class ConceptLabelXfi : ExtensionFunctionDefinition
{
    public DTS DTS { get; set; }
    public ConceptLabelXfi(DTS dts)
    {
        this.DTS = dts;
    }
    public override QName FunctionName => new ("http://www.xbrl.org/2008/function/instance", "concept-label");
    public override int MinimumNumberOfArguments => 2;
    public override int MaximumNumberOfArguments => 4;
    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[]
        { new(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), ' '),
            new (XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?'),                
            new (XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?'),
            new (XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), ' ')};

    public override  XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes) =>
        new(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall() => new ConceptLabelXfiCall(DTS);
}
