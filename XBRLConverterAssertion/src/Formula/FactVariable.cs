namespace XBRLConverter.Assertion.Formula
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Text.RegularExpressions;
    using XBRLConverter.Assertion.Linkbase;
    using XBRLConverter.Assertion.Taxonomy;
    using XBRLConverter.Assertion.Utilities;
    using XBRLConverter.Assertion.Expression;
    using XBRLConverter.Assertion.Formula.Filters;
    using XBRLConverter.Assertion.Instance;
    using XPathParser.Api;

    /// <summary>
    /// Represents a fact variable in XBRL formula assertion.
    /// </summary>
    public class FactVariable : Variable
    {
        /// <summary>
        /// Gets the extended link.
        /// </summary>
        public ExtendedLink ExtLink { get; }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        public List<Filter> Filters { get; set; } = [];

        /// <summary>
        /// Gets the aspects covered in filter list.
        /// </summary>
        public List<string> AspectsCoveredInFilter { get; } = [];

        /// <summary>
        /// Gets the aspect include dimension list.
        /// </summary>
        public List<string> AspectIncludeDimension { get; } = [];

        /// <summary>
        /// Gets the aspect exclude dimension list.
        /// </summary>
        public List<string> AspectExcludeDimension { get; } = [];

        /// <summary>
        /// Gets or sets the variable filter arcs.
        /// </summary>
        public List<Arc> VariableFilterArcs { get; set; } = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="FactVariable"/> class with the specified resource.
        /// </summary>
        public FactVariable(Resource resource) : base(resource)
        {
            // Only the fallbackValue attribute is read; all other attributes are ignored here.
            foreach (XAttribute att in resource.ResourceXElement.Attributes())
            {
                if (att.Name.LocalName.Equals("fallbackValue"))
                {
                    // Runs of whitespace collapse to one space, so " 0 " becomes "0".
                    FallbackString = Regex.Replace(att.Value.Trim(), @"\s+", " ");
                    // Only a fallback that evaluates to an integer sets FallbackValue. Any other
                    // value leaves it null, while FallbackString keeps the text.
                    if (System.Int32.TryParse(EvaluateExpression(FallbackString), out int val))
                    {
                        this.FallbackValue = val;
                    }
                    else
                    {
                        this.FallbackValue = null;
                    }
                }
            }
            ExtLink = resource.ExtendedLinkParent;
        }

        /// <summary>
        /// Sets the filter cover to the specified filter.
        /// </summary>
        /// <param name="filter">The filter to set the cover for.</param>
        public void SetFilterCover(Filter filter)
        {
            // A filter that does not cover contributes nothing, and neither do the sub-filters of
            // a non-covering boolean filter.
            if (filter.Cover)
            {
                if (filter is IAspectCoverFilter acf && acf.AspectCovered != null)
                {
                    // Lists are appended without removing duplicates, so an aspect covered by two
                    // filters appears twice.
                    AspectsCoveredInFilter.AddRange(acf.AspectCovered);
                }

                // Dimension include and exclude lists are taken only when "dimensions" is among
                // the covered aspects.
                if (filter is IDimensionsCoverFilter dcf && dcf.AspectCovered != null && dcf.AspectCovered.Contains("dimensions"))
                {
                    if (dcf.AspectIncludeDimension != null)
                        AspectIncludeDimension.AddRange(dcf.AspectIncludeDimension);
                    if (dcf.AspectExcludeDimension != null)
                        AspectExcludeDimension.AddRange(dcf.AspectExcludeDimension);
                }

                if (filter is BooleanFilter booleanFilter)
                {
                    foreach (Filter f in booleanFilter.SubFilters)
                    {
                        // Each sub-filter's own Cover flag decides whether it contributes.
                        SetFilterCover(f);
                    }
                }
            }
        }
    }
}
