/*
 * Represents a formula variable built from a linkbase resource. It takes its bindAsSequence
 * setting from the resource element and can evaluate a single XPath expression to a string.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Linkbase;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula {
    public class Variable : FormulaResource
    {

        public Variable(Resource resource) : base(resource)
        {
            foreach (var attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("bindAsSequence"))
                {
                    // "true" or "false" are read ignoring case; other values are read as XML
                    // booleans, so "1" and "0" are accepted as well.
                    BindAsSequence = Boolean.TryParse(attr.Value, out var bindAsSequence)
                        ? bindAsSequence
                        : XmlConvert.ToBoolean(attr.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Stays false when the resource has no bindAsSequence attribute; the constructor stops at
        /// the first attribute with that local name.
        /// </summary>
        public bool BindAsSequence { get; set; }

        public string? FallbackString { get; set; }

        public int? FallbackValue { get; set; }

        protected string EvaluateExpression(string expression)
        {
            var processor = XPath2Processor.Instance.Processor;
            XPathCompiler compiler = processor.NewXPathCompiler();
            // Only the exact text "()", the empty sequence, returns an empty string directly;
            // anything else is compiled, and the string form of its single evaluated result is
            // returned.
            if (expression == "()")
            {
                return "";
            }
            return GetSelector(expression, compiler).EvaluateSingle().ToString();
        }
    }
}
