using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Связь dimension-domain из Разделов 2.5 и 2.7 DRS(Правила построения DRS).
    /// </summary>
    public class DimensionDomain : DRSRelationship
    {
        /// <summary>
        /// Соответствие целевой области.
        /// </summary>
        public Concept DomainConcept { get; set; }

        /// <summary>
        /// Измерение
        /// </summary>
        public Dimension Dimension { get; set; }
    }
}
