/*
 * Keeps facts whose context has a scenario on which a boolean test holds, or fails under
 * Complement. When Cover is set, it also reports "complete-scenario" as the covered aspect.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class ScenarioFilter : Filter
    {
        private List<string> aspectCovered;

        public string Test { get; set; }

        public ScenarioFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            string test = (string)resource.ResourceXElement.Attribute(("test")) ?? string.Empty ;
            test = test.TrimEnd().TrimStart();
            test = Regex.Replace(test, @"\s+", " ");
            Test = test;
        }

        public override List<string> AspectCovered
        {
            get
            {
                // Each read while Cover is true builds a new list. With Cover false, the field is
                // returned unchanged and stays null until a read with Cover true sets it.
                if (Cover)
                {
                    aspectCovered = new List<string>() { "complete-scenario" };
                }

                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // Facts without a scenario element are skipped on both sides, so Complement does
                // not keep them either.
                if (itemToFilter.ContextRef.ScenarioElement != null)
                {
                    // The test runs with the scenario element as context item and the variable set
                    // available, and its effective boolean value decides the result.
                    bool testValue = EvaluateExpression<bool>(Test, variableSet, itemToFilter.ContextRef.ScenarioElement, null);
                    if ((!Complement) ? testValue : !testValue)
                    {
                        factItemRange.Add(itemToFilter);
                    }
                }
            }
            return factItemRange;
        }
    }
}
