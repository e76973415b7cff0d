/*
 * Base class for filters that compare a tested fact with the current value of another fact
 * variable. It reads the variable attribute and marks the filter as depending on that variable's
 * value. The three-argument CheckMatch finds that value and passes it to SetModelFact, then runs
 * the subclass's one-argument CheckMatch.
 */
using System;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public abstract class MatchFilter : VariableDependentFilter
    {
        public MatchFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            Variable = (string?)resource.ResourceXElement.Attribute("variable") ?? String.Empty;
        }

        public override bool DependOnFactVariableValue
        {
            get
            {
                return true;
            }
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem?[] dependentVariableValues)
        {
            bool defaultRes = false;
            // The position in variableNamesAsItem is used as an index into
            // dependentVariableValues, so both must list variables in the same order.
            int varIndex = variableSet.variableNamesAsItem.FindIndex(p=>p==Variable);
            // An unknown variable or a missing value returns false directly, without applying
            // Complement.
            if (varIndex < 0)
            {
                return false;
            }
            FactItem? dependentVariableValue = dependentVariableValues[varIndex];
            if (dependentVariableValue == null)
                return defaultRes;
            this.SetModelFact(dependentVariableValue);
            // CheckMatch(FactItem) applies Complement itself, as it is also called directly.
            return CheckMatch(itemToFilter);
        }

    }
}
