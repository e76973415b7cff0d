/*
 * Keeps facts whose concept matches a concept found among the facts bound to Variable. Complement
 * inverts this. EvaluateFilter takes the bound facts from the variable's item list or, failing
 * that, flattens its sequences. SetModelFact records one fact's concept id, and CheckMatch
 * compares later facts with it.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchConceptFilter : MatchFilter, IAspectCoverFilter
    {
        private string? conceptId = null;

        public MatchConceptFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "concept" };
                }
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();

            List<FactItem> facts = new List<FactItem>();
            // A variable absent from variableItems is read from variableSequences by the same key
            // instead.
            if (variableSet.variableItems.ContainsKey(Variable))
            {
                facts = variableSet.variableItems[Variable];
            }
            else
            {
                foreach (List<FactItem> item in variableSet.variableSequences[Variable])
                {
                    facts.AddRange(item);
                }
            }
            // The concept ids are deduplicated, so several bound facts of one concept count as a
            // single candidate.
            List<string> conceptIds = facts.Select((FactItem f) =>
            {
                return f.Concept.Id;
            }).Distinct().ToList();
            // With no bound facts, the result is empty, even when complemented.
            if (facts.Count > 0)
            {
                foreach (FactItem item in itemsToFilter)
                {
                    bool match = conceptIds.Contains(item.Concept.Id);
                    if ((!Complement && match) || (Complement && !match))
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        public override void SetModelFact(FactItem modelFact)
        {
            conceptId = modelFact.Concept.Id;
        }

        public override bool CheckMatch(FactItem currentFact)
        {
           
            // Returns false before any model fact has been set, whatever Complement is. Otherwise
            // the id comparison is XOR'd with Complement.
            return (conceptId != null) && currentFact.Concept.Id.Equals(conceptId) != Complement;
        }
    }
}
