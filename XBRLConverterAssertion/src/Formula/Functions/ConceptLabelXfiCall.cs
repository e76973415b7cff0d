/*
 * Evaluates concept-label by passing the argument array and the DTS object set at construction to
 * ConceptLabelXfiCallCommon.Call; the CopyLocalData and SupplyStaticContext overrides only defer
 * to the base class.
 */
using XBRLConverter.Assertion.Taxonomy;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions;

public class ConceptLabelXfiCall : ExtensionFunctionCall
{
    public DTS DTS { get; set; }
    public ConceptLabelXfiCall(DTS dts)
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
