/*
 * Keeps facts whose context entity identifier has both a given scheme and a given value, or, under
 * Complement, facts where either one differs. Both attributes are stored as expressions and
 * evaluated for each fact, with its context element as context item.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class SpecificIdentifierFilter : Filter
    {
        public string Scheme { get; set; }

        public string Value { get; set; }

        public SpecificIdentifierFilter(Resource resource, DTS dts) : base(resource,dts) 
        {
            string schem = (string)resource.ResourceXElement.Attribute(("scheme")) ?? string.Empty;
            Scheme = Regex.Replace(schem.Trim(), @"\s+", " ");
            string val = (string)resource.ResourceXElement.Attribute(("value")) ?? string.Empty;
            // Each attribute defaults to empty when absent, and whitespace is trimmed and
            // collapsed.
            Value = Regex.Replace(val.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // No variable set is passed, so these expressions are evaluated without fact
                // variables.
                string scheme = EvaluateExpression<string>(Scheme, null, itemToFilter.ContextRef.ContextElement, null);
                string value = EvaluateExpression<string>(Value, null, itemToFilter.ContextRef.ContextElement, null);
                if (Complement)
                {
                    // Complement is the exact negation of the match below. For example, a matching
                    // scheme with a differing value keeps the fact here and drops it otherwise.
                    if (!scheme.Equals(itemToFilter.ContextRef.IdentifierScheme) || !value.Equals(itemToFilter.ContextRef.Identifier))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    // string.Equals is ordinal and case-sensitive, so the scheme and value must
                    // match character for character.
                    if (scheme.Equals(itemToFilter.ContextRef.IdentifierScheme) && value.Equals(itemToFilter.ContextRef.Identifier))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
