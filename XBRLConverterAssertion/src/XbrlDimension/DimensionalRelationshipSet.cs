using System.Collections.Generic;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Множество связей согласно Разделу 2.5 DRS(Правила построения DRS).
    /// </summary>
    public class DimensionalRelationshipSet
    {
        /// <summary>
        /// Все множества согласно Разделу 2.7 DRS(Правила построения DRS).
        /// </summary>
        public List<ConsecutiveRelationshipsSet> ConsecutiveRelationshipsSets { get; set; } = new List<ConsecutiveRelationshipsSet>();
        /// <summary>
        /// Все связи из расширения.
        /// </summary>
        public HashSet<Arc> ArcRelationshipSet { get; set; } = new HashSet<Arc>();
        /// <summary>
        /// Role URI of the relationship set, kept as a plain string.
        /// </summary>
        public string DRSRole { get; set; }
    }
}
