/*
 * Keeps facts whose context identifier scheme contains a match for a regular expression, or has
 * none under Complement. The pattern is read once and applied to each fact's scheme.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class RegExpSchemeFilter : Filter
    {
        public string Pattern { get; set; }

        public RegExpSchemeFilter(Resource resource, DTS dts) : base(resource,dts) 
        {
            string pattern = (string)resource.ResourceXElement.Attribute(("pattern")) ?? string.Empty;
            // The pattern is trimmed, and inner runs of whitespace become a single space.
            Pattern = Regex.Replace(pattern.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The match is a search, not a whole-string test. Without anchors, any matching
                // substring of the scheme is enough.
                Match match = Regex.Match(itemToFilter.ContextRef.IdentifierScheme, Pattern);
                if (Complement)
                {
                    // An empty match counts as a failure, so it sends the fact to the Complement
                    // side.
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
