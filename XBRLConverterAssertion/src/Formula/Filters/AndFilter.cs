/*
 * Combines its sub-filters with a logical AND. It either chains them over a list of facts or, when
 * some sub-filter depends on a fact variable's value, tests one fact at a time in CheckMatch.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class AndFilter : BooleanFilter
    {
        public AndFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // Dependent filters are left to CheckMatch, so the list passes through unchanged here;
            // with no sub-filters nothing is removed.
            if (DependOnFactVariableValue || SubFilters.Count == 0)
            {
                return itemsToFilter;
            }
            else
            {
                List<FactItem> allItems = new List<FactItem>(itemsToFilter);
                foreach (Filter f in SubFilters)
                {
                    // Each sub-filter narrows the output of the one before it, so a fact survives
                    // only if every sub-filter keeps it.
                    itemsToFilter = f.EvaluateFilter(variableSet, itemsToFilter, dts);
                }
                if (Complement)
                {
                    List<FactItem> matched = itemsToFilter;
                    // Complement is taken against the untouched copy: with {A, B, C} and the chain
                    // keeping {B}, the result is {A, C}.
                    itemsToFilter = allItems.FindAll(item => !matched.Contains(item));
                }
            }
            return itemsToFilter;
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            bool match = true;

            // This mirrors EvaluateFilter: a non-dependent AND has already been applied to the
            // list, so here it passes every fact.
            if (!DependOnFactVariableValue || SubFilters.Count == 0)
            {
                return true;
            }
            else
            {
                foreach (Filter f in SubFilters)
                {
                    // Once match is false, && skips the CheckMatch calls of the remaining
                    // sub-filters.
                    match =  match && f.CheckMatch(variableSet, itemToFilter, dependentVariableValues);
                }
                // Complement is applied here for the dependent path; the set-based path above applies it separately.
                if (Complement)
                {
                    return !match;
                }
                return match;
            }
        }
    }
}
