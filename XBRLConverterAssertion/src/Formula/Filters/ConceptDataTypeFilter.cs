/*
 * Keeps the facts whose concept's data type matches a QName, or the other facts when Complement is
 * set. Only local names are compared. Strict mode checks only the concept's declared type name;
 * otherwise the concept's XsdType also counts.
 */
using System.Xml.Linq;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class ConceptDataTypeFilter : ConceptCoverFilter
    {
        public bool Strict { get; set; }
        public string? QName { get; set; }

        public ConceptDataTypeFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // TryParse accepts "true" in any letter case; a missing or unparsable attribute leaves
            // Strict false.
            Strict = bool.TryParse((string?)resource.ResourceXElement.Attribute("strict"), out bool strict) && strict;
            var e = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("type") && d.Name.LocalName.Equals("qnameExpression"))
                .FirstOrDefault();
            if (e != null)
            {
                string cleanedExpression = Regex.Replace(e.Value.Trim(), @"\s+", " ");
                QName = this.EvaluateExpression<string>(cleanedExpression);
            }
            var simpleType = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("type") && d.Name.LocalName.Equals("qname"))
                .FirstOrDefault();
            if (simpleType != null)
            {
                // Here the literal qname is read last, so it overrides an evaluated
                // qnameExpression when both exist.
                QName = Regex.Replace(simpleType.Value.Trim(), @"\s+", " ");
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> matchedFacts = new List<FactItem>();

            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // For "xbrli:monetaryItemType" this gives "monetaryItemType"; with no colon
                // IndexOf is -1 and the whole name is used.
                string typeName = QName.Substring(QName.IndexOf(':') + 1);
                if (Strict)
                {
                    if (Complement ^ itemToFilter.Concept.Type.Name.Equals(typeName))
                    {
                        matchedFacts.Add(itemToFilter);
                    }
                }
                else
                {
                    string xsdType = itemToFilter.Concept.XsdType.ToString();
                    // In non-strict mode, a match on either the XsdType text or the declared type
                    // name is enough.
                    if (Complement ^ (xsdType.Equals(typeName) || itemToFilter.Concept.Type.Name.Equals(typeName)))
                    {
                        matchedFacts.Add(itemToFilter);
                    }
                }
            }
            return matchedFacts;
        }
    }
}
