/*
 * Keeps the facts whose concept period type equals the filter's periodType attribute, or, with
 * Complement, the facts whose period type differs.
 */
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Instance;
namespace XBRLConverter.Assertion.Formula.Filters;

public class ConceptPeriodTypeFilter : ConceptCoverFilter
{
    public string PeriodType { get; set; }

    public ConceptPeriodTypeFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        // A missing attribute becomes an empty string, so only concepts whose PeriodTypeString is
        // empty would match.
        PeriodType = (string)resource.ResourceXElement.Attribute("periodType") ?? string.Empty;
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        Dts = dts;
        List<FactItem> temp = new List<FactItem>();

        foreach (var fact in itemsToFilter)
        {
            if (Complement)
            {
                // The comparison is ordinal and case-sensitive, and the input order of facts is
                // kept.
                if (!fact.Concept.PeriodTypeString.Equals(PeriodType))
                {
                    temp.Add(fact);
                }
            }
            else
            {
                if (fact.Concept.PeriodTypeString.Equals(PeriodType))
                {
                    temp.Add(fact);
                }
            }

        }

        return temp;
    }
}
