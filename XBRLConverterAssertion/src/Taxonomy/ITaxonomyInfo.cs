using System.Collections.Generic;

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>
    /// Taxonomy Information Interface
    /// </summary>
    public interface ITaxonomyInfo
    {
        /// <summary>
        /// Gets the list of the concepts.
        /// </summary>
        /// <value>
        /// The concepts.
        /// </value>
        List<Concept>? Concepts { get; }

        /// <summary>
        /// Gets the linkbases.
        /// </summary>
        /// <value>
        /// The linkbases.
        /// </value>
        List<string>? Linkbases { get; }

        /// <summary>
        /// Gets the concept label by HREF.
        /// </summary>
        /// <param name="href">The href.</param>
        List<string>? GetConceptLabelByHref(string href);

        /// <summary>
        /// Gets the concept label by concept name.
        /// </summary>
        /// <param name="conceptName">Name of the concept.</param>
        string? GetConceptLabelByConceptName(string conceptName);
    }
}
