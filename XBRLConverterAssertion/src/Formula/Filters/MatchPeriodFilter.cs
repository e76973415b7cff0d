/*
 * Matches facts whose period element is structurally identical to that of a fact bound to
 * Variable. Complement inverts this. EvaluateFilter scans every bound fact for each input fact.
 * SetModelFact stores a single fact for CheckMatch to compare against. The comparison is by XML
 * structure, so dates written in different lexical forms do not match.
 */
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchPeriodFilter : MatchFilter
    {
        public MatchPeriodFilter(Resource resource, DTS dts) : base(resource, dts)
        {
               }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "period" };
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
                // Reads the bound facts directly from variableItems, without the sequence fallback
                // that MatchConceptFilter uses.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {
                    if (XNode.DeepEquals(factItem.ContextRef.PeriodElement, factsModel[i].ContextRef.PeriodElement))
                    {
                        matched = true;
                        break;
                    }


                }
                // With no bound facts, nothing passes, even when complemented.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }

        /// <summary>
        /// Holds the last fact passed to SetModelFact, and stays null until the first call.
        /// </summary>
        private FactItem _modelFact;

        public override void SetModelFact(FactItem modelFact)
        {
            _modelFact = modelFact;
        }

        public override bool CheckMatch(FactItem currentFact)
        {
            if (_modelFact != null)
            {
                if (Complement)
                {
                    return !XNode.DeepEquals(currentFact.ContextRef.PeriodElement, _modelFact.ContextRef.PeriodElement);
                }
                else
                {
                    return XNode.DeepEquals(currentFact.ContextRef.PeriodElement, _modelFact.ContextRef.PeriodElement);
                }
            }
            // Before any model fact is set, the method returns false, whatever Complement is.
            return false; 
        }

    }
}
