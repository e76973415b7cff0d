/*
 * Keeps facts that share an XML parent element with at least one fact selected by a named
 * variable, or, under Complement, facts that share it with none. For each input fact, the variable
 * is resolved, instance facts are gathered and filtered through that variable, and the resulting
 * facts' parents are compared.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class SiblingFilter : Filter
    {
        public string Variable { get; set; }

        public SiblingFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            string variable = (string)resource.ResourceXElement.Attribute(("variable")) ?? string.Empty;
            Variable = Regex.Replace(variable.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The variable lookup, fact gathering and filtering run again for every input
                // fact, inside the loop.
                FactVariable variable = variableSet.GetFactVariable(Variable, variableSet);
                List<FactItem> factItems = GetItems(InstanceDocument.Instance.Facts);
                // The candidate siblings are the instance facts that pass the named variable's own
                // filtering, not the facts in itemsToFilter.
                List<FactItem> filteredFacts = variableSet.FilteringFacts(variableSet, variable, factItems);
                bool sharesParent = false;
                for (int i = 0; i < filteredFacts.Count; i++)
                {
                    if (Complement)
                    {
                        // In complement mode a fact is kept only when no selected fact
                        // shares its parent.
                        if (itemToFilter.FactElement.Parent.Equals(filteredFacts[i].FactElement.Parent))
                        {
                            sharesParent = true;
                            // Break stops the search at the first sibling found.
                            break;
                        }
                    }
                    else
                    {
                        // The parents are compared with Equals on the parent elements. The fact is
                        // added once, at the first sibling found.
                        if (itemToFilter.FactElement.Parent.Equals(filteredFacts[i].FactElement.Parent))
                        {
                            factItemRange.Add(itemToFilter);
                            break;
                        }
                    }
                }
                // This is the Complement decision. It runs after the search, so a fact is added
                // only when no sibling was found.
                if (Complement && !sharesParent)
                {
                    factItemRange.Add(itemToFilter);
                }
            }
            return factItemRange;
        }
    }
}
