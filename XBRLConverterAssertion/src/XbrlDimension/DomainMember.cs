using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Связь domain-member; dimension-default из расширения.
    /// </summary>
    public class DomainMember : DRSRelationship
    {
        /// <summary>
        /// Область.
        /// </summary>
        public Concept Domain { get; set; }
        /// <summary>
        /// Член.
        /// </summary>
        public Concept Member { get; set; }
        /// <summary>
        /// Атрибут, определяющий, что член может быть определен в экземпляре.
        /// </summary>
        public bool Usable { get; set; }

        /// <summary>
        /// Usable stays false until it is set explicitly, so callers must assign it after
        /// construction.
        /// </summary>
        public DomainMember(Concept domain, Concept member) {
            Domain = domain;
            Member = member;
        }
    }
}
