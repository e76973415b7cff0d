/*
 * Filters facts by comparing each fact's scenario element structurally with the scenario elements
 * of the facts bound to Variable, and reports the complete-scenario aspect while Cover is set. No
 * members are removed first, so any difference in dimension members prevents a match.
 */
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Compares the full scenario element, dimensional members included. Variable must be bound as
    /// items.
    /// </summary>
    public class MatchScenarioFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchScenarioFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "complete-scenario" };
                }
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                // A missing key throws only once an input fact exists.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {
                    // DeepEquals treats two null scenarios as equal, so facts without scenarios
                    // match each other. A null scenario never matches a present one.
                    if (XNode.DeepEquals(factItem.ContextRef.ScenarioElement, factsModel[i].ContextRef.ScenarioElement))
                    { matched = true;
                        break;
                    }
                }
                // Example: with Complement set, an input fact is kept only when no bound scenario
                // equals its own. With no bound facts nothing is kept.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }
    }
}
