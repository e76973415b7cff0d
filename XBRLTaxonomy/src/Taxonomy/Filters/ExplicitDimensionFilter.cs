using System.Xml;
using XBRLTaxonomy.Taxonomy.Aspect;
using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;

namespace XBRLTaxonomy.Taxonomy.Filters
{
    /// <summary>
    /// Фильтр явного измерения: измерение и, если заданы, допустимые значения (df:member)
    /// </summary>
    public class ExplicitDimensionFilter : DimensionFilter
    {
        internal ExplicitDimensionFilter(TaxonomyXBRL taxonomy, explicitDimension resource)
            : base(taxonomy, resource, resource.dimension)
        {
            Members = (resource.member ?? []).Select(m => new MemberModel(m)).ToList();
        }

        public List<MemberModel> Members { get; }

        /// <summary>
        /// Passes an explicit dimension aspect of this filter's dimension whose member is one of the
        /// members (or any member when none is listed). A member with a linkrole and arcrole also
        /// admits its children or descendants in that network, as its axis says.
        /// </summary>
        public override bool CheckAspect(XBRLTaxonomy.Taxonomy.Aspect.Aspect aspect)
        {
            if (aspect is not AspectExplicitDimension ad || ad.Dimension != Dimension.Qname)
            {
                return false;
            }

            return Members.Count == 0 || (ad.QName != null && Members.Any(m => Matches(m, ad.QName)));
        }

        private bool Matches(MemberModel member, XmlQualifiedName value)
        {
            if (member.Qname == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(member.Linkrole) || string.IsNullOrEmpty(member.ArcRole))
            {
                return member.Qname == value;
            }

            bool self = member.Axis is MemberModelAxis.childorself or MemberModelAxis.descendantorself;
            bool deep = member.Axis is MemberModelAxis.descendant or MemberModelAxis.descendantorself;
            if (self && member.Qname == value)
            {
                return true;
            }

            var network = new Table.ConceptRelationshipNode.Network(Taxonomy, member.Linkrole, member.ArcRole);
            var seen = new HashSet<XmlQualifiedName>();
            var level = new List<XmlQualifiedName> { member.Qname };
            while (level.Count > 0)
            {
                level = level.SelectMany(q => Taxonomy.GetConceptByName(q.ToString()) is { } concept
                    ? network.Children(concept).Select(c => c.Qname) : []).Where(seen.Add).ToList();
                if (level.Contains(value))
                {
                    return true;
                }

                if (!deep)
                {
                    break;
                }
            }

            return false;
        }
    }
}
