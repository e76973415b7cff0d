/*
 * Explicit hypercube dimension that reads its domains from dimension-domain arcs and flattens each
 * domain, with all its explicit sub-members, into one lookup by qname. Domain members come from
 * the shared DimensionMembersCollection, so their domain-member children are already built when
 * AddMember flattens them. CheckMember decides whether a member, or the absence of one, is
 * allowed: a given explicit member must be in the flattened set, and no member is allowed only
 * when the dimension's default is in it. The default qname is fetched from the
 * DefaultMembersCollection on first use and cached, including a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLTaxonomy.Taxonomy.Dimension;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Hypercube explicit dimensions.
    /// </summary>
    public class HypercubeExplicitDimension : HypercubeDimension
    {
        /// <summary>
        /// Queried lazily by DefaultMemberQname, not in the constructor.
        /// </summary>
        private readonly DefaultMembersCollection defaultMembers;

        public HypercubeExplicitDimension(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcdConcept) : base(taxonomy, link, hcdConcept)
        {
            this.defaultMembers = defaultMembers;
            // Domains are read during construction, so EffectiveMembers is complete once the
            // object exists.
            ReadDomains(dimensionMembers);
        }

        /// <summary>
        /// Records that the lookup already returned null, so a dimension without a default is
        /// looked up only once.
        /// </summary>
        private bool isEmptyDefaultMemberQname;
        private XmlQualifiedName defaultMemberQname;
        public XmlQualifiedName DefaultMemberQname
        {
            get
            {
                if (isEmptyDefaultMemberQname)
                {
                    return null;
                }
                if (defaultMemberQname == null)
                {
                    defaultMemberQname = defaultMembers.GetDefaultMember(Qname);
                    isEmptyDefaultMemberQname = (defaultMemberQname == null);
                }
                return defaultMemberQname;
            }
        }

        /// <summary>
        /// Each domain and every explicit member below it, keyed by qname. Example: domain D with
        /// members m1 and m2, where m2 has child m3, gives keys D, m1, m2, m3.
        /// </summary>
        public Dictionary<XmlQualifiedName, DimensionMember> EffectiveMembers { get; } = new Dictionary<XmlQualifiedName, DimensionMember>();

        public void AddMember(DimensionMember member)
        {
            // Members that are not explicit are ignored.
            if (member is DimensionExplicitMember members)
            {
                AddAllMember(members);
            }
        }


        private void ReadDomains(DimensionMembersCollection dimensionMembers)
        {
            // Every locator of the dimension concept in Link is followed.
            foreach (Locator locator in taxonomy.GetLocatorByHref(Link, Concept.Href))
            {
                foreach (Arc arc in taxonomy.GetArcByStartLabel(Link, locator.Label))
                {
                    if (!(arc is DefinitionArc domainArc && domainArc.Arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain")) continue;

                    // Only a locator target of the arc's To label inside Link is followed, and the
                    // element it locates must be a Concept to become a domain.
                    if (!(taxonomy.GetElementByLabelInsideLink(Link, domainArc.To)
                            .FirstOrDefault(p => p is Locator) is Locator domainLocator)) continue;

                    switch (taxonomy.GetElementByHref(domainLocator.Href).FirstOrDefault())
                    {
                        case Concept domainConcept:
                            // With a targetRole, the domain is built in the first definition link
                            // of that role holding the domain concept, so its members are read
                            // from that link; if none holds it, an exception is thrown.
                            if (!string.IsNullOrEmpty(domainArc.TargetRole))
                            {
                                DimensionMember dimensionMember = null;
                                foreach (Link link in taxonomy
                                    .GetTaxonomyLinkByRole(domainArc.TargetRole)
                                    .Where(
                                        p => p.ExtendedLink 
                                        is definitionLink))
                                {
                                    List<Locator> locators
                                        = taxonomy.GetLocatorByHref(link, domainConcept.Href);
                                    if (locators != null && locators.Any())
                                    {
                                        dimensionMember =
                                            dimensionMembers.GetDM(
                                                taxonomy, link, Qname,
                                                domainConcept.Qname);
                                        break;
                                    }
                                }

                                if (dimensionMember == null)
                                {
                                    throw new Exception("Не найдено измерение для концепта "
                                                        + domainConcept.Name
                                                        + " для targetRole = "
                                                        + domainArc.TargetRole);
                                }

                                AddMember(dimensionMember);
                            }
                            else
                            {
                                AddMember(dimensionMembers.GetDM(taxonomy, Link, Qname, domainConcept.Qname));
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the member and, depth first, all explicit descendants; a qname reached twice, such
        /// as two domains sharing a member, is skipped.
        /// </summary>
        public void AddAllMember(DimensionExplicitMember member)
        {
            // Returning on a qname already present also ends the recursion when nested members
            // lead back to an added qname.
            if (EffectiveMembers.ContainsKey(member.Qname)) return;
            EffectiveMembers.Add(member.Qname, member);
            foreach (DimensionMember childMember in member.Members)
            {
                if (childMember is DimensionExplicitMember dimensionExplicitMember)
                {
                    AddAllMember(dimensionExplicitMember);
                }
            }
        }

        public override bool CheckMember(DimensionMember member)
        {
            // No member means the default applies: valid only when a default exists and lies in
            // the flattened domains. Example: default a0 with EffectiveMembers {D, a0, a1} gives
            // true, and no default gives false.
            if (member == null)
            {
                if (DefaultMemberQname != null)
                {
                    if (EffectiveMembers.TryGetValue(DefaultMemberQname, out _))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Only the qname is compared, so any explicit member object with that qname
                // passes; typed members fall through to false.
                if (member is DimensionExplicitMember dimensionExplicitMember)
                {
                    if (EffectiveMembers.TryGetValue(dimensionExplicitMember.Qname, out _))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
