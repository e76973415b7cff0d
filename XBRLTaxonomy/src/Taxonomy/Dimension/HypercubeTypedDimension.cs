/*
 * Typed hypercube dimension: a member passes only when it is a DimensionTypedMember of this same
 * dimension qname; only the kind and dimension qname are checked, and null fails.
 */
namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Hypercube typed dimensions.
    /// </summary>
    public class HypercubeTypedDimension : HypercubeDimension
    {
        public HypercubeTypedDimension(ITaxonomyXBRL taxonomy, Link link, IConcept hcdConcept) : base(taxonomy, link, hcdConcept)
        {
        }

        public override bool CheckMember(DimensionMember member)
        {
            return member is DimensionTypedMember dtm && dtm.DimensionQname.Equals(Qname);
        }
    }
}
