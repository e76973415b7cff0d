using System.Collections.Generic;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// An aspect cover filter is a boolean filter that has a cover aspect. When in an aggregation destination is used where any of the aspect covered no longer has a unique value the filter does not apply to
    /// that part of the instance, see 3.5.3.6.6 for an example. The cover property of the aspect cover filter defines what aspects are covered by the aggregation filter. 
    /// This priority of the filter is equal to the priority of the parent boolean filter.
    /// </summary>
    public interface IAspectCoverFilter
    {
        /// <summary>
        ///     Gets the list of dimensions that are covered
        /// </summary>
        /// <value>
        /// The aspect covered.
        /// </value>
        List<string> AspectCovered { get; }

    }
}
