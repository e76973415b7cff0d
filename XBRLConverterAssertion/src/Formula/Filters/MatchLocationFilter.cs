/*
 * Keeps facts that sit under the same parent element as a fact bound to Variable, and reports the
 * location aspect while Cover is set. EvaluateFilter does the whole comparison over the bound list
 * itself.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchLocationFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchLocationFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "location" };
                }
                return aspectCovered;
            }
        }

        /// <summary>
        /// Keeps a fact when its parent element equals that of a bound fact, using XElement.Equals
        /// rather than structural comparison.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                // A missing Variable key throws here, but only once there is an input fact to
                // test.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {
                    // XElement does not override Equals, so this is reference equality. Two facts
                    // match only when they are children of the very same element node.
                    if (factItem.FactElement.Parent.Equals(factsModel[i].FactElement.Parent))
                    { matched = true;
                        break;
                    }

                }
                // An empty binding keeps nothing, complemented or not.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }
    }
}
