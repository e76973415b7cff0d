using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Связь hypercube-dimension из Разделов 2.4 и 2.7 DRS(Правила построения DRS).
    /// </summary>
    public class HypercubeDimension: DRSRelationship
    {
        /// <summary>
        /// Соответствие целевой концепции связи.
        /// </summary>
        public Hypercube Hypercube { get; set; }

        /// <summary>
        /// Измерение
        /// </summary>
        public virtual Dimension Dimension { get; set; }
    }
}
