/*
 * Normal hypercube: adds nothing to HypercubeBase, so its check is the base check as is.
 */
namespace XBRLTaxonomy.Taxonomy.Dimension;
/// <summary>
/// Hypercube class.
/// </summary>
public class Hypercube : HypercubeBase
{
    public Hypercube(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcConcept, bool closed) : base(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed)
    {
    }
}
