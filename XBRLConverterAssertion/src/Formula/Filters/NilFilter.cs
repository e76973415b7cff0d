/*
 * Keeps facts by their nil flag. With Complement off, only nil facts pass; with it on, only
 * non-nil facts pass. Order is preserved, and the variable set and DTS arguments are ignored.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class NilFilter : Filter
    {
        public NilFilter(Resource resource, DTS dts) : base(resource, dts)
        { }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                if ((!Complement && factItem.IsNilSpecified) || (Complement && !factItem.IsNilSpecified))
                {
                    result.Add(factItem);
                }
            }
            return result;
        }
    }
}
