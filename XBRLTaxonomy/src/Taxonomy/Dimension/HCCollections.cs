/*
 * Caches hypercubes per link so a hypercube concept is read into dimensions once per link and per
 * kind, exclusion or normal. GetHC returns a cached cube or constructs a new one, which reads all
 * its dimensions in its constructor, and appends it to that link's list.
 */
using System.Collections.Generic;
using System.Linq;

namespace XBRLTaxonomy.Taxonomy.Dimension;
/// <summary>
/// Collection of Hypercubes.
/// </summary>
public class HCCollections
{

    private readonly Dictionary<Link, List<HypercubeBase>> hypercubesByLink = new Dictionary<Link, List<HypercubeBase>>();

    internal Dictionary<Link, List<HypercubeBase>> HypercubesByLink
    {
        get
        {
            return hypercubesByLink;
        }
    }

    internal HypercubeBase GetHC(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcConcept,
        bool isExclusion = false, bool closed = true)
    {
        if (hypercubesByLink.TryGetValue(link, out var coll))
        {
            // A cube is matched by concept and kind only; the closed flag applies only when a cube
            // is first built, so a later call with a different flag gets the existing cube.
            var hcInLink = coll.FirstOrDefault(p => p.HCConcept == hcConcept && (p is ExclusionHypercube) == isExclusion);
            if (hcInLink != null)
            {
                return hcInLink;
            }
        }

        HypercubeBase newHc;
        if (isExclusion)
        {
            newHc = new ExclusionHypercube(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed);
        }
        else
        {
            newHc = new Hypercube(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed);
        }
        
        if (!HypercubesByLink.TryGetValue(link, out var hypercubesInLink))
        {
            hypercubesInLink = new List<HypercubeBase>();
            HypercubesByLink.Add(link, hypercubesInLink);
        }

        hypercubesInLink.Add(newHc);

        return newHc;
    }


}
