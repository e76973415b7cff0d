/*
 * Keeps facts whose context period end equals a date and time computed from the filter's date and
 * time expressions. It works on one of two paths. When those expressions do not depend on fact
 * variables, EvaluateFilter computes the target once and filters the whole list. When they do,
 * EvaluateFilter passes everything through and CheckMatch decides per fact, using the dependent
 * variables' values.
 */
using System.Collections.Generic;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class PeriodEndFilter : PeriodFilter
    {

        public PeriodEndFilter(Resource resource, DTS dts, VariableSet variableSet) : base(variableSet, resource, dts)
        {
        }


        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // On the dependent path no filtering happens here, and CheckMatch later does the real
            // test.
            if (DependOnFactVariableValue) return itemsToFilter;
            // This sets DateT. Without a time attribute, a date such as "2021-12-31" becomes
            // 2021-12-31 00:00:00.
            GetDateAndTime(variableSet);
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                if (Complement)
                {
                    // DateTime equality is exact, so an end date carrying any time other than the
                    // computed one does not match.
                    if (!itemToFilter.ContextRef.PeriodEndDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (itemToFilter.ContextRef.PeriodEndDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }


        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // Returning true on the non-dependent path leaves the decision to EvaluateFilter, so
            // the filter is never applied twice.
            if (!DependOnFactVariableValue) return true;
            var filterPeriodEndDate = GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);
            if (!Complement)
            {
                return itemToFilter.ContextRef.PeriodEndDate.Equals(filterPeriodEndDate);
            }
            else
            {
                return !itemToFilter.ContextRef.PeriodEndDate.Equals(filterPeriodEndDate);
            }
        }
    }
}
