/*
 * Keeps facts whose context period start equals a date and time built from the filter's
 * expressions. It follows the same split as the other period filters: EvaluateFilter handles
 * targets known up front, and CheckMatch handles those that depend on fact variable values.
 */
using System;
using System.Collections.Generic;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class PeriodStartFilter : PeriodFilter
    {

        public PeriodStartFilter(Resource resource, DTS dts, VariableSet variableSet) : base(variableSet, resource, dts)
        {
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // When the date or time refers to fact variables, the whole list is returned unchanged
            // for CheckMatch to decide later.
            if (DependOnFactVariableValue) return itemsToFilter;
            GetDateAndTime(variableSet);
            List<FactItem> factItemRange = new List<FactItem>();
            // DateT is rebuilt from the Date and Time strings that GetDateAndTime has just set.
            DateT = DateTime.Parse(Date + " " + Time);
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                if (Complement)
                {
                    // Under Complement a fact is kept whenever its start differs in any part,
                    // including the time of day.
                    if (!itemToFilter.ContextRef.PeriodStartDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (itemToFilter.ContextRef.PeriodStartDate.Equals(DateT))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // This is the per-fact path: the target is computed from this fact and the dependent
            // variables' values, then compared with PeriodStartDate.
            if (!DependOnFactVariableValue) return true;
            var filterPeriodStartDate = GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);
            if (!Complement)
            {
                return itemToFilter.ContextRef.PeriodStartDate.Equals(filterPeriodStartDate);
            }
            else
            {
                return !itemToFilter.ContextRef.PeriodStartDate.Equals(filterPeriodStartDate);
            }
        }
    }
}
