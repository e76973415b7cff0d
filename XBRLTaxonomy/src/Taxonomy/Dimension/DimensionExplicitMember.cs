/*
 * Builds one explicit dimension member and, recursively, its sub-members by following
 * domain-member arcs in a definition link. The linked constructor resolves the member's concept to
 * a locator in its link and walks the outgoing domain-member arcs. It gets each target member
 * through the shared DimensionMembersCollection, which caches members per link, dimension and
 * member qname and stops cycles. A targetRole on an arc moves the lookup into a definition link of
 * that role that holds the target concept. Every sub-member is built under this member's dimension
 * qname.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Dimension explicit member
    /// </summary>
    public class DimensionExplicitMember : DimensionMember
    {
        /// <summary>
        /// Used only to read the linkbase during construction; the short constructor leaves it
        /// null.
        /// </summary>
        private readonly ITaxonomyXBRL taxonomy;

        /// <summary>
        /// Sets Qname and Link before reading children, because ReadDimensionMembers looks both up.
        /// </summary>
        public DimensionExplicitMember(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, Link link,
            XmlQualifiedName dimensionQname, XmlQualifiedName memQname) : base(dimensionQname)
        {
            this.taxonomy = taxonomy;
            Qname = memQname;
            Link = link;
            ReadDimensionMembers(dimensionMembers);
        }

        /// <summary>
        /// Builds a bare member with no arcs read, so Link stays null and Members stays empty.
        /// </summary>
        public DimensionExplicitMember(XmlQualifiedName dimensionQname, XmlQualifiedName memQname) : base(
            dimensionQname)
        {
            Qname = memQname;
        }

        public XmlQualifiedName Qname { get; private set; }
        public Link Link { get; private set; }

        private void ReadDimensionMembers(DimensionMembersCollection dimensionMembers)
        {
            Locator locator =
                taxonomy
                    .GetLocatorByHref(Link, taxonomy.GetConceptByQname(Qname).Href)
                    .FirstOrDefault();

            // Only arcs starting at the first locator of this concept in Link are followed.
            foreach (Arc arc in taxonomy.GetArcByStartLabel(Link, locator.Label))
            {
                if (!(arc is DefinitionArc domainMemberArc && domainMemberArc.Arcrole == "http://xbrl.org/int/dim/arcrole/domain-member")) continue;

                // The arc's To label is resolved inside Link, and only a locator target is
                // followed; any other target is skipped.
                if (!(taxonomy.GetElementByLabelInsideLink(Link, domainMemberArc.To)
                        .FirstOrDefault(p => p is Locator) is Locator memberLocator)) continue;

                switch (taxonomy.GetElementByHref(memberLocator.Href).FirstOrDefault())
                {
                    case Concept concept:
                        // With a targetRole, the child is built in the first definition link of
                        // that role whose locators include the concept, not in Link; if no such
                        // link has it, construction throws.
                        if (!string.IsNullOrEmpty(domainMemberArc.TargetRole))
                        {
                            DimensionMember dimensionMember = null;
                            foreach (Link link in taxonomy
                                .GetTaxonomyLinkByRole(domainMemberArc.TargetRole)
                                .Where(
                                    p => p.ExtendedLink
                                         is definitionLink))
                            {
                                List<Locator> locators
                                    = taxonomy.GetLocatorByHref(link, concept.Href);
                                if (locators != null && locators.Any())
                                {
                                    dimensionMember =
                                        dimensionMembers.GetDM(taxonomy, link, DimensionQname, concept.Qname);
                                    break;
                                }
                            }

                            if (dimensionMember == null)
                            {
                                throw new Exception("Не найден элемент для концепта "
                                                    + concept.Name
                                                    + " для targetRole = "
                                                    + domainMemberArc.TargetRole);
                            }

                            AddMember(dimensionMember);
                        }
                        else
                        {
                            // Without a targetRole the child lives in the same link, so a member
                            // already cached for that concept and dimension is reused.
                            AddMember(dimensionMembers.GetDM(taxonomy, Link, DimensionQname, concept.Qname));
                        }

                        break;
                }
            }
        }
    }
}
