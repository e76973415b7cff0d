/*
 * Exclusion hypercube: reads its dimensions exactly like a normal hypercube but inverts the base
 * check, so a member set passes only when the base rules reject it.
 */
using System.Collections.Generic;

namespace XBRLTaxonomy.Taxonomy.Dimension;
/// <summary>
/// Exclusion Hypercube.
/// </summary>
public class ExclusionHypercube : HypercubeBase
{
    public ExclusionHypercube(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcConcept, bool closed) : base(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed)
    {
    }

    public override bool CheckHC(IEnumerable<DimensionMember> members)
    {
        return !base.CheckHC(members);
    }
}
