/*
 * Filters facts by entity identifier against the facts bound to the variable named in the
 * resource. AspectCovered reports the entity-identifier aspect only while Cover is set.
 * EvaluateFilter does the list matching itself and never calls SetModelFact.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchEntityIdentifierFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchEntityIdentifierFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    // The list is rebuilt on every read while Cover is true. Once Cover is false,
                    // the last built list, or null, is still returned.
                    aspectCovered = new List<string> { "entity-identifier" };
                }
                return aspectCovered;
            }
        }

        /// <summary>
        /// Keeps a fact when its entity identifier equals that of any bound fact, or differs from
        /// all when complemented. Variable must be bound as items, otherwise the indexer throws.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                // The lookup sits inside the loop, so a missing key throws only when itemsToFilter
                // holds a fact. An empty input returns an empty list without touching the binding.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {
                    if (factItem.ContextRef.Identifier.Equals(factsModel[i].ContextRef.Identifier))
                    {
                        matched = true;
                        break;
                    }
                }
                // Example: with bound identifiers A and B, an input fact with B is kept unless
                // Complement is set. With Complement set, an input fact with C is kept instead.
                if (factsModel.Count > 0 && matched != Complement)
                {
                    result.Add(factItem);
                }
            }
            return result;
        }
    }
}
