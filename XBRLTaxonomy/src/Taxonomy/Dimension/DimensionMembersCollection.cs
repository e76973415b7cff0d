/*
 * Caches explicit dimension members so each combination of link, dimension qname and member qname
 * is built once and shared. GetDM looks the member up in a three-level dictionary and otherwise
 * constructs a DimensionExplicitMember, whose constructor calls back into GetDM for each
 * sub-member. The building set tracks members under construction, so a cycle of arcs ends in an
 * exception instead of endless recursion.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Dimensions Collection.
    /// </summary>
    public class DimensionMembersCollection
    {
        /// <summary>
        /// Keyed by link, then dimension qname, then member qname; the same member concept under
        /// another dimension or in another link is a separate object.
        /// </summary>
        private readonly Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>>
            dmByLink
                = new Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>>();

        /// <summary>
        /// Holds the keys of members whose constructor is running; each entry lives only while that
        /// constructor runs.
        /// </summary>
        private readonly HashSet<(Link, XmlQualifiedName, XmlQualifiedName)> building =
            new HashSet<(Link, XmlQualifiedName, XmlQualifiedName)>();

        public DimensionMember GetDM(ITaxonomyXBRL taxonomy, Link link, XmlQualifiedName dimConceptQname,
            XmlQualifiedName memConceptQname)
        {
            Dictionary<XmlQualifiedName, DimensionMember> dictionary = null;
            Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>> memberQnameAndDimensionClasses;

            if (dmByLink.TryGetValue(link, out memberQnameAndDimensionClasses))
            {
                if (memberQnameAndDimensionClasses.TryGetValue(dimConceptQname, out dictionary))
                {
                    if (dictionary.TryGetValue(memConceptQname, out DimensionMember dm))
                    {
                        return dm;
                    }
                }
            }

            // Missing levels are created before construction so the new member can be stored
            // afterwards; nested GetDM calls during construction may add sibling entries to the
            // same inner dictionary.
            if (memberQnameAndDimensionClasses == null)
            {
                memberQnameAndDimensionClasses =
                    new Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>();
                dictionary = new Dictionary<XmlQualifiedName, DimensionMember>();
                memberQnameAndDimensionClasses.Add(dimConceptQname, dictionary);
                dmByLink.Add(link, memberQnameAndDimensionClasses);
            }
            else if (dictionary == null)
            {
                dictionary = new Dictionary<XmlQualifiedName, DimensionMember>();
                memberQnameAndDimensionClasses.Add(dimConceptQname, dictionary);
            }

            // The constructor can recurse into GetDM before the member is cached below, so a cycle
            // of domain-member arcs is stopped here by the members still being built.
            if (!building.Add((link, dimConceptQname, memConceptQname)))
            {
                throw new InvalidOperationException("Domain-member arcs lead back to a member that is still being built in this link.");
            }

            DimensionExplicitMember newDimensionMember;
            try
            {
                newDimensionMember = new DimensionExplicitMember(taxonomy, this, link, dimConceptQname, memConceptQname);
            }
            finally
            {
                // Removal happens in finally, so a failed construction frees the key and caches
                // nothing.
                building.Remove((link, dimConceptQname, memConceptQname));
            }

            // Reading children that reach the same member in this link throws above, before it
            // is cached.
            dictionary.Add(newDimensionMember.Qname, newDimensionMember);

            return newDimensionMember;
        }
    }
}
