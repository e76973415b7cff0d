/*
 * Runs a call of concept-label-string by forwarding its argument array, together with the DTS
 * object set at construction, to ConceptLabelXfiCallCommon.Call, and returns that result
 * unchanged.
 */
using XBRLConverter.Assertion.Taxonomy;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

public class ConceptLabelQNameXfiCall : ExtensionFunctionCall
{
    public DTS DTS { get; set; }
    public ConceptLabelQNameXfiCall(DTS dts)
    {
        this.DTS = dts;
    }
    public override void CopyLocalData(ExtensionFunctionCall destination)
    {
        base.CopyLocalData(destination);
    }

    public override void SupplyStaticContext(StaticContext context)
    {
        base.SupplyStaticContext(context);
    }

    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        return ConceptLabelXfiCallCommon.Call(arguments, DTS);
    }
}
