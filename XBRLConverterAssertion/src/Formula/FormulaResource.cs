/*
 * Holds what every formula linkbase object shares: the source resource, its serialized XML and its
 * id attribute, which is read either from a resource element or from an arc element. GetSelector
 * compiles XPath expressions for subclasses and retries once with a different function name for
 * one specific compile error.
 */
using System.Linq;
using System.Xml.Linq;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula
{
    using XPathParser.Api;
    using Utilities;
    using System;

    public class FormulaResource
    {
        public FormulaResource(XBRLConverter.Assertion.Linkbase.Arc arc)
        {
            // The id attribute is matched by local name, so any namespace qualifies, and Id is
            // null when the attribute is absent. This constructor leaves Resource unset, so Label
            // needs Resource assigned before it is read.
            this.Id = arc.ArcElement.Attributes().FirstOrDefault(x => x.Name.LocalName == "id")?.Value;
        }

        public Resource Resource { get; set; }
        public string Id { get; set; }
        public string Label { get => Resource.Label; }
        public string ResourceXElement { get; set; }

        public FormulaResource(Resource resource)
        {
            Resource = resource;
            // Keeps the resource element as a serialized string rather than as an XElement.
            ResourceXElement = resource.ResourceXElement.ToString();
            this.Id = resource.ResourceXElement.Attributes().FirstOrDefault(x => x.Name.LocalName == "id")?.Value;
        }

        public static XPathSelector GetSelector(string expression, XPathCompiler compiler)
        {
            try
            {
                // The expression is rewritten by InsertXsdate and then CheckSelectorExpression
                // before it is compiled. Load returns a selector that is ready to evaluate.
                return compiler.Compile(expression.InsertXsdate().CheckSelectorExpression()).Load();
            }
            catch (Exception ex)
            {
                // Only this concept-label conversion error triggers one retry, with every
                // "concept-label" replaced by "concept-label-string". Any other error is rethrown,
                // and an error from the retry propagates as well.
                if (ex.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
                {
                    return compiler.Compile(expression.InsertXsdate().Replace("concept-label", "concept-label-string").CheckSelectorExpression()).Load();
                }
                throw;
            }
        }
    }
}
