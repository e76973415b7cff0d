/*
 * Keeps facts whose context entity identifier contains a match for a regular expression, or has
 * none under Complement. The pattern is read once from the resource and applied to each fact.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class RegExpIdentifierFilter : Filter
    {
        public string Pattern { get; set; }

        public RegExpIdentifierFilter(Resource resource, DTS dts) : base(resource,dts) 
        {
            string pattern = (string)resource.ResourceXElement.Attribute(("pattern")) ?? string.Empty;
            // Inner runs of whitespace in the pattern are collapsed to one space before use.
            Pattern = Regex.Replace(pattern.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // Regex.Match searches anywhere in the identifier unless the pattern is anchored.
                // For example, "12" matches "A1234", but "^12$" does not.
                Match match = Regex.Match(itemToFilter.ContextRef.Identifier, Pattern);
                if (Complement)
                {
                    // A match of length zero counts as no match, so a pattern that can match only
                    // the empty string behaves as if nothing matched.
                    if (match.Length <= 0)
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else 
                {
                    if (match.Length > 0)
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
