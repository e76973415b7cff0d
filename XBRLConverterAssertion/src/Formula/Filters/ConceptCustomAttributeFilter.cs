/*
 * Reads a concept custom-attribute filter's settings from its resource. These are a value
 * attribute, evaluated as an expression, and the attribute's QName, given literally or as an
 * expression.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class ConceptCustomAttributeFilter : ConceptCoverFilter
    {
        public string? Value { get; set; }
        public string? QName { get; set; }
        public ConceptCustomAttributeFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            Value = ((string)resource.ResourceXElement.Attribute("value")) ?? string.Empty;
            // Only a non-empty value is evaluated; a missing attribute leaves Value as the empty
            // string.
            if (!string.IsNullOrEmpty(Value))
                Value = EvaluateExpression<string>(Value);
            var simpleAttribute = resource.ResourceXElement.Descendants()
              .Where(d => d.Parent.Name.LocalName.Equals("attribute") && d.Name.LocalName.Equals("qname"))
              .FirstOrDefault();
            if (simpleAttribute != null)
            {
                // After trimming, runs of whitespace are collapsed to single spaces.
                QName = Regex.Replace(simpleAttribute.Value.Trim(), @"\s+", " ");
            }

            var e = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("attribute") && d.Name.LocalName.Equals("qnameExpression"))
                .FirstOrDefault();
            if (e != null)
            {
                string cleanedExpression = Regex.Replace(e.Value.Trim(), @"\s+", " ");
                // This runs after the literal qname lookup, so an expression overrides a literal
                // qname when both are present.
                QName = EvaluateExpression<string>(cleanedExpression);
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            return new List<FactItem>();
        }
    }
}
