/*
 * Keeps the facts that sit inside an XML element with a given local name, or, when Complement is
 * set, the facts that don't. The constructor takes the ancestor name from a literal qname or an
 * evaluated qnameExpression under the filter's ancestor element. EvaluateFilter then compares that
 * name with the XML ancestors of each fact element.
 */
using System.Xml.Linq;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class AncestorFilter : Filter
    {
        public string? Ancestor { get; set; }
        public AncestorFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            var simpleAncestorName = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("ancestor") && d.Name.LocalName.Equals("qname"))
                .FirstOrDefault();
            if (simpleAncestorName != null)
            {
                Ancestor = Regex.Replace(simpleAncestorName.Value.Trim(), @"\s+", " ");
            }

            var e = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("ancestor") && d.Name.LocalName.Equals("qnameExpression"))
                .FirstOrDefault();
            if (e != null)
            {
                string cleanedExpression = Regex.Replace(e.Value.Trim(), @"\s+", " ");
                // This is assigned after the literal qname, so an expression wins when both are
                // present.
                Ancestor = EvaluateExpression<string>(cleanedExpression);
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> matchedFacts = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The prefix is dropped and only the local name is compared, so namespaces are
                // ignored: "xbrli:context" becomes "context", and a name with no colon gives
                // IndexOf -1, so the whole string is kept.
                string ancestorName = Ancestor.Substring(Ancestor.IndexOf(':') + 1);
                if (Complement ^ itemToFilter.FactElement.Ancestors().Any(a => a.Name.LocalName.Equals(ancestorName)))
                {
                    matchedFacts.Add(itemToFilter);
                }
            }
            return matchedFacts;
        }
    }
}
