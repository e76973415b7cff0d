/*
 * Filters facts by unit against the facts bound to Variable, leaving the unit comparison itself to
 * FactItem.UnitEquals, and reports the unit aspect while Cover is set. EvaluateFilter walks the
 * bound facts for each input fact and stops at the first with an equal unit.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchUnitFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchUnitFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    // The aspect list is replaced on each read while Cover holds.
                    aspectCovered = new List<string> { "unit" };
                }
                return aspectCovered;
            }
        }
        /// <summary>
        /// Keeps a fact when UnitEquals holds against any bound fact, or fails for all when
        /// complemented. An empty binding yields nothing.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                // The binding is looked up per input fact. A missing key throws, while an empty
                // itemsToFilter returns an empty list without any lookup.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {
                    if (factItem.UnitEquals(factsModel[i]))
                    {
                        matched = true;
                        break;
                    }
                }
                // Example: with bound facts in two units, an input fact in a third unit leaves
                // matched false, so it is kept only when Complement is set.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }
    }
}
