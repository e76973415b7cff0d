using System.Collections.Generic;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Keeps facts that agree with facts bound to another variable on that variable's uncovered
    /// aspects.
    /// </summary>
    public class RelativeFilter : Filter
    {
        public string Variable { get; set; }

        public RelativeFilter(Resource resource, DTS dts) : base(resource, dts) 
        {
            Variable = (string)resource.ResourceXElement.Attribute(("variable")) ?? string.Empty;
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> factItemRange = new List<FactItem>();
            FactVariable definingVariable = variableSet.GetFactVariable(Variable, variableSet);
            // The indexer throws if the variable has not yet been evaluated and stored.
            List<FactItem> items = variableSet.variableItems[Variable];
            // With no facts bound to the variable nothing can match, so the result is empty.
            if (items.Count == 0) return factItemRange;
            FactVariable relativeFilterVariable = GetFactVariableFromFilter(Label, variableSet);
            // Compares the facts that are members of $x with the corresponding uncovered aspects of each fact
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                foreach (FactItem itemX in items)
                {
                    // A fact matching several of the variable's facts is added only once, at its
                    // first match.
                    if (variableSet.MatchUncoveredAspect(itemX, itemToFilter, variableSet, definingVariable, relativeFilterVariable))
                    {
                        factItemRange.Add(itemToFilter);
                        break;
                    }
                }
            }
            return factItemRange;
        }
    }
}
