using System.Collections.Generic;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Множество связей согласно Разделу 2.7 DRS(Правила построения DRS).
    /// Данный класс безразличен к наличию расширений.
    /// </summary>
    public class ConsecutiveRelationshipsSet
    {
        /// <summary>
        /// HasHypercube, который определяет текущее множество.
        /// </summary>
        public HasHypercube HasHypercube { get; set; }

        /// <summary>
        /// Wсе HypercubeDimension, которые зависят от HasHypercube.
        /// </summary>
        public List<HypercubeDimension> HypercubeDimensions { get; set; } = new List<HypercubeDimension>();

        /// <summary>
        /// Wсе DimensionDomain, которые зависят от HasHypercube и каждого HypercubeDimension.
        /// </summary>
        public List<DimensionDomain> DimensionDomains { get; set; } = new List<DimensionDomain>();

        /// <summary>
        /// Wсе DomainMember, которые зависят от HasHypercube и каждого DimensionDomain.
        /// </summary>
        public List<DomainMember> DomainMembers { get; set; } = new List<DomainMember>();

        /// <summary>
        /// Все Concept, которые зависят от HasHypercube и каждого DomainMember.
        /// </summary>
        public List<Taxonomy.Concept> Members { get; set; } = new List<Taxonomy.Concept>();
    }
}
