/*
 * Base for a hypercube dimension, holding the dimension concept, its qname and the link it was
 * read from; the base CheckMember rejects every member. CreateHypercubeDimension picks the
 * subclass: a concept with a non-empty TypedDomainRef becomes a typed dimension, and any other
 * becomes an explicit one that reads its domains in its constructor.
 */
using System.Xml;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Base Hypercube Dimension.
    /// </summary>
    public class HypercubeDimension
    {
        /// <summary>
        /// Kept for subclasses that read the linkbase.
        /// </summary>
        protected ITaxonomyXBRL taxonomy;

        protected HypercubeDimension(ITaxonomyXBRL taxonomy, Link link, IConcept hcdConcept)
        {
            this.taxonomy = taxonomy;
            Qname = hcdConcept.Qname;
            Concept = hcdConcept;
            Link = link;
        }

        public Link Link { get; set; }

        public XmlQualifiedName Qname { get; private set; }
        public IConcept Concept { get; private set; }

        public virtual bool CheckMember(DimensionMember member)
        {
            return false;
        }

        /// <summary>
        /// создание HypercubeDimension
        /// </summary>
        /// <param name="hcdConcept"></param>
        /// <returns></returns>
        public static HypercubeDimension CreateHypercubeDimension(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
            Link link, IConcept hcdConcept)
        {
            if (!string.IsNullOrEmpty(hcdConcept.TypedDomainRef))
            {
                return new HypercubeTypedDimension(taxonomy, link, hcdConcept);
            }

            return new HypercubeExplicitDimension(taxonomy, dimensionMembers, defaultMembers, link, hcdConcept);
        }
    }
}
