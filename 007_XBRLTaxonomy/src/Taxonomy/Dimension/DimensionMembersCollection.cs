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
        /// Cache keyed by link, then dimension qname, then member qname, so one member object is
        /// shared per link and dimension.
        /// </summary>
        private readonly Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>>
            dmByLink
                = new Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>>();

        /// <summary>
        /// Returns the cached member or builds a new one; a new member reads its own children,
        /// which call back here recursively.
        /// </summary>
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

            // After the lookups, a null outer map means the link was never seen; a null inner one
            // means only this dimension is new under a known link.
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
            // of domain-member arcs would not end here.
            var newDimensionMember = new DimensionExplicitMember(taxonomy, this, link, dimConceptQname, memConceptQname);
            // Add throws if a recursive call has already cached the same member qname for this
            // link and dimension.
            dictionary.Add(newDimensionMember.Qname, newDimensionMember);

            return newDimensionMember;
        }
    }
}
