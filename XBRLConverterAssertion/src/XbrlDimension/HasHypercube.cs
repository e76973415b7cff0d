using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Связь primary-item-hypercube из Разделов 2.2 и 2.7 DRS(Правила построения DRS).
    /// </summary>
    public class HasHypercube : DRSRelationship
    {
        /// <summary>
        /// Соответствие целевой концепции связи.
        /// </summary>
        public Concept PrimaryItem { get; set; }
        /// <summary>
        /// Гиперкуб.
        /// </summary>
        public Hypercube Hypercube { get; set; }
    }
}
