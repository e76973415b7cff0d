/*
 * Keeps numeric, non-nil facts whose precision is at least a minimum, or below it under
 * Complement. The minimum is read and evaluated once, in the constructor.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class PrecisionFilter : Filter
    {
        private int _minimum;

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public PrecisionFilter(Resource resource, DTS dts) : base(resource, dts) 
        {
            string min = (string)resource.ResourceXElement.Attribute(("minimum")) ?? string.Empty;
            min = Regex.Replace(min.Trim(), @"\s+", " ");
            // The minimum attribute is evaluated as an expression with no context. If the text is
            // not an integer, TryParse sets _minimum to 0, so every kept fact's precision is
            // compared against 0.
            int.TryParse(EvaluateExpression<string>(min, null, null, null), out _minimum);
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> factItemRange = new List<FactItem>();
            foreach (FactItem itemToFilter in itemsToFilter)
            {
                // Nil facts and non-numeric concepts are dropped on both sides, so Complement does
                // not bring them back.
                if (!itemToFilter.IsNilSpecified && itemToFilter.Concept.IsNumeric)
                {
                    if (Complement)
                    {
                        if (itemToFilter.Precision < Minimum)
                        {
                            factItemRange.Add(itemToFilter);
                        }
                    }
                    else 
                    {
                        // With Minimum 2, a fact with precision 4 is kept here, while one with
                        // precision 1 is kept only under Complement.
                        if (itemToFilter.Precision >= Minimum)
                        {
                            factItemRange.Add(itemToFilter);
                        }
                    }
                }
            }
            return factItemRange;
        }
    }
}
