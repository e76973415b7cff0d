using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Combines subfilters with a logical OR; filtering a list and checking a single fact are split
    /// by whether the subfilters depend on fact variable values.
    /// </summary>
    public class OrFilter : BooleanFilter
    {
        public OrFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {

        }
        /// <summary>
        /// EvaluateFilter method for OrFilter. Each subfilter is applied to itemsToFilter and the facts matched by any of them
        /// are collected. This method returns list of facts that are matching with the filter.
        /// </summary>
        /// <param name="variableSet">variableSet</param>
        /// <param name="itemsToFilter">itemsToFilter</param>
        /// <param name="dts">dts</param>
        /// <returns>returns list of facts that are matching with the filter</returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // List filtering is skipped when the result depends on fact variable values, which
            // CheckMatch handles instead; with no subfilters every candidate passes.
            if (DependOnFactVariableValue || SubFilters.Count == 0) return itemsToFilter;
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (Filter subFilter in SubFilters)
            {
                // Except keeps a fact matched by several subfilters from being added twice, so the
                // result preserves first-match order without duplicates.
                factItemRange.AddRange(subFilter.EvaluateFilter(variableSet, itemsToFilter, dts).Except(factItemRange));
            }
            // Complement is applied to the combined result, not to each subfilter.
            return Complement ? itemsToFilter.Where(f => !factItemRange.Contains(f)).ToList() : factItemRange;
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // Only value-dependent OR filters are checked per fact here; the rest were already
            // applied in EvaluateFilter.
            if (!DependOnFactVariableValue || SubFilters.Count == 0) return true;

            bool orFilterResult = false;
            foreach (Filter subFilter in SubFilters)
            {
                // The short-circuit stops calling later subfilters once one has matched.
                orFilterResult = orFilterResult || subFilter.CheckMatch(variableSet, itemToFilter, dependentVariableValues);
            }

            // Complement is applied to the combined result, not to each subfilter.
            if (!Complement)
            {
                return orFilterResult;
            }
            else
            {
                return !orFilterResult;
            }
        }
    }
}
