/*
 * Filters facts by their place in the instance XML. The whitespace-normalised Location expression
 * is evaluated against the first fact bound to Variable and must yield an XML fragment. Each input
 * fact is kept or dropped by comparing its parent element with that fragment. The fragment is
 * rebuilt for every input fact.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class LocationFilter : Filter, IAspectCoverFilter
    {

        public LocationFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            string variable = (string?)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
            // Trims the value and collapses each run of whitespace into one space, so a name split
            // over lines in the linkbase still resolves.
            Variable = Regex.Replace(variable.Trim(), @"\s+", " ");
            string location = (string?)resource.ResourceXElement.Attribute("location") ?? string.Empty;
            Location = Regex.Replace(location.Trim(), @"\s+", " ");
        }

        public string Variable { get; set; }
        public string Location { get; set; }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "location" };
                }
                return aspectCovered;
            }
        }
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // Stores the DTS passed in so that expression evaluation uses it.
            this.Dts = dts;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem factItem in itemsToFilter)
            {
                FactVariable factVariable = variableSet.GetFactVariable(Variable, variableSet);
                List<FactItem> allFacts = GetItems(InstanceDocument.Instance.Facts);
                // Narrows all instance facts to those the fact variable's own filters accept. The
                // first of these becomes the context for evaluating Location.
                List<FactItem> facts = variableSet.FilteringFacts(variableSet, factVariable, allFacts);
                // When no fact is bound, the input fact is dropped, even if the filter is
                // complemented.
                if (facts.Count > 0)
                {
                    string expression = EvaluateExpression<string>(Location, variableSet, facts[0].FactElement, null);
                    // XElement.Parse throws if the expression result is not well-formed XML with a
                    // single root.
                    XElement xe = XElement.Parse(expression);
                    // The plain branch compares the input fact's parent structurally with the
                    // parsed element. The complemented branch keeps the input fact when its
                    // parent does not structurally equal the parsed element.
                    if(( !Complement && XNode.DeepEquals(factItem.FactElement.Parent, xe)) || (Complement && !XNode.DeepEquals(factItem.FactElement.Parent, xe)))
                        result.Add(factItem); }
            }
            return result;
        }
    }
}
