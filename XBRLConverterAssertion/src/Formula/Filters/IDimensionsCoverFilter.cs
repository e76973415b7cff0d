using System.Collections.Generic;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// An aspect cover filter that also covers included and excluded dimensions.
    /// </summary>
    public interface IDimensionsCoverFilter : IAspectCoverFilter
    {
        /// <summary>
        ///     Gets the list of dimensions that are excluded.
        /// </summary>
        /// <value>
        /// The excluded dimensions.
        /// </value>
        List<string> AspectExcludeDimension { get; }

        /// <summary>
        ///     Gets the list of dimensions that are included.
        /// </summary>
        /// <value>
        /// The included dimensions.
        /// </value>
        List<string> AspectIncludeDimension { get; }
    }
}
