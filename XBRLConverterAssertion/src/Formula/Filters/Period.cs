using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Evaluates a general test expression against each fact element to decide period coverage.
    /// </summary>
    public class Period : PeriodCoverFilter
    {
        public string Test { get; set; }

        public Period(Resource resource, DTS dts) : base(resource, dts)
        {
            string test = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            Test = Regex.Replace(test.Trim(), @"\s+", " ");
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            // The formula namespaces must be set before evaluation so prefixes in Test resolve.
            namespaces = dts.DtsFormula.Namespaces;

            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // Only the exact string "true" counts as a match; any other result, including
                // "false" or empty, is a non-match.
                string matchResult = EvaluateExpression<string>(Test, variableSet, itemToFilter.FactElement, null); ;
                if (Complement)
                {
                    if (!matchResult.Equals("true"))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
                else
                {
                    if (matchResult.Equals("true"))
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
