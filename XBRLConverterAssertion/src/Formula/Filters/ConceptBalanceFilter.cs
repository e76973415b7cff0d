/*
 * Keeps the facts whose concept has the balance named by the filter's balance attribute, or the
 * other facts when Complement is set.
 */
using System.Xml.XPath;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class ConceptBalanceFilter : ConceptCoverFilter
    {
        public string? Balance { get; set; }
        public ConceptBalanceFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            Balance = ((string)resource.ResourceXElement.Attribute("balance")) ?? string.Empty;
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> matchedFacts = new();

            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The value "none" matches concepts with an empty balance string. Any other value,
                // including the empty string from a missing attribute, is compared exactly, so
                // "debit" keeps only concepts whose BalanceString is "debit".
                if (Complement ^ (Balance == "none" ? itemToFilter.Concept.BalanceString == "" : itemToFilter.Concept.BalanceString.Equals(Balance)))
                {
                    matchedFacts.Add(itemToFilter);
                }
            }
            return matchedFacts;
        }
    }
}
