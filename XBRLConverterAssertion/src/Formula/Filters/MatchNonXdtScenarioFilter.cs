/*
 * Keeps facts whose scenario, with XDT dimension members removed, equals the stripped scenario of
 * some fact bound to Variable. Complement inverts this. Each context element is copied before
 * explicitMember and typedMember children are removed, so the contexts in the instance stay
 * unchanged. Only the first scenario element in each copy is compared.
 */
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchNonXDTScenarioFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchNonXDTScenarioFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "non-XDT-scenario" };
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
                // Reads the bound facts straight from variableItems, without the sequence fallback
                // that MatchConceptFilter uses.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                XElement testScenario = new XElement(factItem.ContextRef.ContextElement);
                testScenario.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "explicitMember").Remove();
                testScenario.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "typedMember").Remove();
                // This is null when the context has no scenario. XNode.DeepEquals treats two nulls
                // as equal, so two contexts without scenarios match. A scenario holding only
                // dimension members becomes an empty element, and that does not equal a missing
                // scenario.
                XElement extTestScenario = testScenario.Descendants(XNamespace.Get("http://www.xbrl.org/2003/instance") + "scenario").FirstOrDefault();
                bool matched = false;
                for (int i = 0; i < factsModel.Count; i++)
                {

                    XElement modelScenario = new XElement(factsModel[i].ContextRef.ContextElement);
                    modelScenario.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "explicitMember").Remove();
                    modelScenario.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "typedMember").Remove();
                    XElement extModelScenarion = modelScenario.Descendants(XNamespace.Get("http://www.xbrl.org/2003/instance") + "scenario").FirstOrDefault();

                    if (XNode.DeepEquals(extTestScenario, extModelScenarion))
                    {
                        matched = true;
                        break;
                    }
                }
                // When no facts are bound, the input fact is dropped whatever Complement is.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }
    }
}
