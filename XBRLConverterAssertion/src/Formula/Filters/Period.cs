/*
 * Applies a general test expression to each fact's context period and keeps the facts for which
 * the test is true, or false when Complement is set. Test is read from the resource's test
 * attribute and normalised once. Each fact then gets its own evaluation, with that fact's period
 * element as the context item.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Evaluates a general test expression against each fact's context period to decide period
    /// coverage.
    /// </summary>
    public class Period : PeriodCoverFilter
    {
        public string Test { get; set; }

        public Period(Resource resource, DTS dts) : base(resource, dts)
        {
            string test = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            // A missing test attribute becomes an empty string. Surrounding whitespace is trimmed
            // and inner runs are collapsed to one space.
            Test = Regex.Replace(test.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            // The inherited namespaces field is refreshed from the DTS's formula namespaces before
            // any expression is evaluated.
            namespaces = dts.DtsFormula.Namespaces;

            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // The test's effective boolean value decides the match, so an empty result is a
                // non-match.
                bool matchResult = EvaluateExpression<bool>(Test, variableSet, itemToFilter.ContextRef.PeriodElement, null); ;
                // Complement flips the per-fact decision, so every input fact lands on exactly one
                // side.
                if (Complement)
                {
                    if (!matchResult)
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (matchResult)
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
