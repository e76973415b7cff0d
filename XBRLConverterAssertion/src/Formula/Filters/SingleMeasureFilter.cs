/*
 * Keeps numeric facts whose unit has exactly one measure with a given local name, or a different
 * name under Complement. The measure comes either from a literal qname, read once, or from a
 * qnameExpression evaluated per fact.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class SingleMeasureFilter : UnitCoverFilter
    {
        public string Measure { get; set; }

        public string Expression { get; set; }

        public SingleMeasureFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // Only a qname directly under an element named "measure" is read, and the first one
            // found is used.
            XElement measure = resource.ResourceXElement.Descendants()
                              .Where(d => d.Parent.Name.LocalName.Equals("measure") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (measure != null)
            {
                Measure = Regex.Replace(measure.Value.Trim(), @"\s+", " ");
            }
            XElement measureExpression = resource.ResourceXElement.Descendants()
                              .Where(d => d.Parent.Name.LocalName.Equals("measure") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
            if (measureExpression != null)
            {
                // The expression text is stored here and evaluated later, per fact.
                this.Expression = Regex.Replace(measureExpression.Value.Trim(), @"\s+", " ");
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // Non-numeric facts are skipped on both sides.
                if (itemToFilter.Concept.IsNumeric)
                {
                    if (Expression != null)
                    {
                        // The result overwrites Measure for each fact, with the fact element as
                        // context item. Measure therefore holds the value from the last fact
                        // evaluated.
                        Measure = EvaluateExpression<string>(Expression, variableSet, itemToFilter.FactElement, null);
                    }
                    // The prefix is stripped, so "iso4217:USD" compares as "USD" against the
                    // measure's local name, and the namespace is ignored. With no colon, IndexOf
                    // gives -1 and the whole string is kept.
                    string measure = Measure.Substring(Measure.IndexOf(':') + 1);
                    // Units with zero or several measures, such as a divide, are dropped on both
                    // sides.
                    if (itemToFilter.UnitRef.Measures.Count == 1)
                    {
                        if (Complement)
                        {
                            if (!string.Equals(itemToFilter.UnitRef.Measures[0].LocalName, measure))
                            {
                                factItemRange.Add(itemToFilter);
                            }
                        }
                        else
                        {
                            if (string.Equals(itemToFilter.UnitRef.Measures[0].LocalName, measure))
                            {
                                factItemRange.Add(itemToFilter);
                            }
                        }
                    }
                }
            }
            return factItemRange;
        }
    }
}
