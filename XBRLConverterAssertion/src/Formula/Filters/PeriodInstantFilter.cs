/*
 * Keeps facts whose context instant equals the date and time computed from the filter's
 * expressions. It uses the base class's two paths: one target for the whole list when nothing
 * depends on fact variables, and a per-fact CheckMatch when something does.
 */
using System.Collections.Generic;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class PeriodInstantFilter : PeriodFilter
    {
        public PeriodInstantFilter(Resource resource, DTS dts, VariableSet variableSet) : base(variableSet, resource, dts)
        {
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // Dependent filters pass every fact through here and are decided later by CheckMatch.
            if (DependOnFactVariableValue) return itemsToFilter;
            // DateT is computed once and compared with every fact.
            GetDateAndTime(variableSet);
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                if (Complement)
                {
                    // Equality is exact to the tick, so an instant of 2021-12-31 00:00:00 matches
                    // a computed value with no time part, but not one with "12:00:00".
                    if (!itemToFilter.ContextRef.InstantDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (itemToFilter.ContextRef.InstantDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // Non-dependent filters always accept here, since EvaluateFilter has already applied
            // them.
            if (!DependOnFactVariableValue) return true;
            var filterInstantDateTime = GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);
            if (!Complement)
            {
                return itemToFilter.ContextRef.InstantDate.Equals(filterInstantDateTime);
            }
            else
            {
                return !itemToFilter.ContextRef.InstantDate.Equals(filterInstantDateTime);
            }
        }
    }
}
