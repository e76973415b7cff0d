/*
 * Evaluates a parameter resource's select expression once, when the parameter is constructed, and
 * keeps the result as a string.
 */
using System.Xml.XPath;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Linkbase;
using XPathParser.Api;


namespace XBRLConverter.Assertion.Formula
{
    public class Parameter : FormulaResource
    {
        public Parameter(XBRLConverter.Assertion.Linkbase.Resource resource) : base(resource)
        {
            foreach (var attr in resource.ResourceXElement.Attributes())
            {
                // The attribute is matched by local name. If no select attribute exists, Value
                // stays null.
                if (attr.Name.LocalName.Equals("select"))
                {
                    this.Value = EvaluateExpression(attr.Value);
                }
            }
        }

        public string Value { get; set; }

        protected string EvaluateExpression(string expression)
        {
            // Each call makes a new compiler, and the selector is evaluated with no context item
            // or variable bindings set.
            var compiler = XPath2Processor.Instance.Processor.NewXPathCompiler();
            var selector = GetSelector(expression, compiler);
            var result = selector.EvaluateSingle();
            return result.ToString();
        }
    }
}
