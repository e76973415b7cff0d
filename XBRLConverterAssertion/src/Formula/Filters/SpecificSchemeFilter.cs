/*
 * Keeps facts whose context identifier scheme equals the value of the filter's scheme expression,
 * or differs from it under Complement. The expression is evaluated once per fact, against that
 * fact's context.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class SpecificSchemeFilter : Filter
    {
        public string Scheme { get; set; }

        public SpecificSchemeFilter(Resource resource, DTS dts) : base(resource,dts) 
        {
            string scheme = (string )resource.ResourceXElement.Attribute("scheme") ?? string.Empty ;
            // A missing scheme attribute becomes an empty expression, and whitespace is trimmed
            // and collapsed.
            Scheme = Regex.Replace(scheme.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            // The inherited namespaces field is taken from the DTS's formula namespaces before any
            // evaluation.
            namespaces = dts.DtsFormula.Namespaces;

            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The scheme is evaluated with the fact's context element as context item and
                // without a variable set.
                string schemeValue = EvaluateExpression<string>(Scheme, null, itemToFilter.ContextRef.ContextElement, null);
                if (Complement)
                {
                    // The comparison is ordinal and case-sensitive against IdentifierScheme.
                    if (!schemeValue.Equals(itemToFilter.ContextRef.IdentifierScheme))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (schemeValue.Equals(itemToFilter.ContextRef.IdentifierScheme))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
