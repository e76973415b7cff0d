/*
 * Holds an aspect-cover filter's settings and, instead of removing facts, records them on the fact
 * variable it was built for. The constructor collects the named aspects and the dimension QNames
 * to include or exclude, each given literally or as an evaluated expression. EvaluateFilter merges
 * these into the variable's AspectsCoveredInFilter, AspectIncludeDimension and
 * AspectExcludeDimension lists and hands the fact list back untouched. Its effect therefore lies
 * in that shared state, not in the returned list.
 */
using System.Xml.Linq;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class AspectCoverFilter : Filter, IDimensionsCoverFilter, IAspectCoverFilter
    {
        /// <summary>
        /// The variable whose cover lists EvaluateFilter writes into; the constructor sets it once.
        /// </summary>
        private readonly FactVariable factVariable;


        /// <summary>
        /// Returns the backing list itself, so changes made by a caller are seen by this filter
        /// too.
        /// </summary>
        public override List<string> AspectCovered
        {
            get
            {
                return aspectCovered;
            }
        }

        private readonly List<string> aspectCovered = new List<string>();

        public List<string> AspectIncludeDimension { get; } = new List<string>();

        public List<string> AspectExcludeDimension { get; } = new List<string>();

        public AspectCoverFilter(Resource resource, DTS dts, FactVariable pfactVariable) : base(resource, dts)
        {
            this.factVariable = pfactVariable;
            var aspects = resource.ResourceXElement.Descendants()
                .Where(d => d.Name.LocalName.Equals("aspect"));
            foreach (var aspect in aspects)
            {
                // Each aspect element's text is added as it is, with no trimming, and repeats are
                // kept.
                aspectCovered.Add(aspect.Value);
            }
            var forAspectIncludeDimensions = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qnameExpression"));
            foreach (var includedim in forAspectIncludeDimensions)
            {
                string cleanedExpression = Regex.Replace(includedim.Value.Trim(), @"\s+", " ");
                // Expression forms are added before literal qname forms, so the list holds
                // evaluated names first; the exclude list below follows the same order.
                AspectIncludeDimension.Add(EvaluateExpression<string>(cleanedExpression));
            }
            var forAspectIncludeDimensionsQName = resource.ResourceXElement.Descendants()
                .Where(d => d.Name.LocalName.Equals("qname") && d.Parent.Name.LocalName.Equals("dimension"));
            foreach (var includedimname in forAspectIncludeDimensionsQName)
            {
                string cleanedExpression = Regex.Replace(includedimname.Value.Trim(), @"\s+", " ");
                AspectIncludeDimension.Add(cleanedExpression);
            }

            var forAspectExcludeDimensions = resource.ResourceXElement.Descendants()
                .Where(d => d.Parent.Name.LocalName.Equals("excludeDimension") && d.Name.LocalName.Equals("qnameExpression"));
            foreach (var excludedim in forAspectExcludeDimensions)
            {
                string cleanedExpression = Regex.Replace(excludedim.Value.Trim(), @"\s+", " ");
                AspectExcludeDimension.Add(EvaluateExpression<string>(cleanedExpression));
            }
            var forAspectExcludeDimensionsQName = resource.ResourceXElement.Descendants()
                .Where(d => d.Name.LocalName.Equals("qname") && d.Parent.Name.LocalName.Equals("excludeDimension"));
            foreach (var excludedimname in forAspectExcludeDimensionsQName)
            {
                string cleanedExpression = Regex.Replace(excludedimname.Value.Trim(), @"\s+", " ");
                AspectExcludeDimension.Add(cleanedExpression);
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // Only names not already present are added, so repeated calls, or several filters on
            // one variable, leave no duplicates; nothing is ever removed here.
            foreach (string aspect in AspectCovered)
            {
                if (!factVariable.AspectsCoveredInFilter.Contains(aspect))
                {
                    factVariable.AspectsCoveredInFilter.Add(aspect);
                }
            }
            // Any include or exclude dimension means the dimensions aspect counts as covered, even
            // if no aspect element named it.
            if (AspectIncludeDimension.Any() || AspectExcludeDimension.Any())
            {
                if (!factVariable.AspectsCoveredInFilter.Contains("dimensions"))
                {
                    factVariable.AspectsCoveredInFilter.Add("dimensions");
                }
            }
            foreach (string includeDimAsp in AspectIncludeDimension)
            {
                if (!factVariable.AspectIncludeDimension.Contains(includeDimAsp))
                {
                    factVariable.AspectIncludeDimension.Add(includeDimAsp);
                }
            }
            foreach (string excludeDimAsp in AspectExcludeDimension)
            {
                if (!factVariable.AspectExcludeDimension.Contains(excludeDimAsp))
                {
                    factVariable.AspectExcludeDimension.Add(excludeDimAsp);
                }
            }
            // The list is returned unchanged; the filter's whole effect lies in the updates above.
            return itemsToFilter;
        }
    }
}
