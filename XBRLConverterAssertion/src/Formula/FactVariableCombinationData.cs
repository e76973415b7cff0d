/*
 * Holds a fact variable's name and, after SetVariable, one combination-data entry for each of its
 * variable-dependent filters, kept in filter order.
 */
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;

namespace XBRLConverter.Assertion.Formula
{
    public class FactVariableCombinationData
    {
        /// <summary>
        /// Gets or sets the name of the fact variable.
        /// </summary>
        public string Name { get; set; }

        public FactVariable Variable { get; internal set; }

        public List<VariableDependentFilterCombinationData> VariableDependentFilters { get; set; }

        public void SetVariable(FactVariable variable)
        {
            Variable = variable;

            // A new list on each call keeps repeated calls from adding entries twice.
            VariableDependentFilters = [];

            foreach (Filter f in variable.Filters)
            {
                // Other filter types get no entry.
                if (f is VariableDependentFilter vdf)
                {
                    VariableDependentFilters.Add(new VariableDependentFilterCombinationData(vdf));
                }
            }
        }
    }
}
