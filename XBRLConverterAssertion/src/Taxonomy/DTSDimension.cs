/*
 * Builds the dimensional model of a DTS in three ordered passes, all run by the constructor. The
 * first pass collects hypercube and dimension concepts by substitution group. The second walks
 * every definitionLink network and turns its arcs into has-hypercube, hypercube-dimension,
 * dimension-domain, domain-member and dimension-default entries, each kept in a map keyed by the
 * network's role. The third assembles one dimensional relationship set per has-hypercube role by
 * following arcs whose roles chain into one another, then records the primary items that inherit
 * through domain-member arcs. IsMemberAppliedForDim answers later queries from the
 * dimension-domain and domain-member maps and caches each answer per dimension and member.
 */
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.XbrlDimension;

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>  
    /// The dimensional information of a Discoverable Taxonomy Set. It collects hypercubes and
    /// dimensions, discovers the dimensional arcs of the definition networks and builds the
    /// dimensional relationship sets and the primary items inherited through them.
    /// </summary>  
    public class DTSDimension
    {
        /// <summary>
        /// XBRL Hypercubes defined in the DTS
        /// </summary>
        public List<Hypercube> Hypercubes { get; } = new List<Hypercube>();

        /// <summary>
        /// XBRL Dimensions defined in the DTS
        /// </summary>
        public List<Dimension> Dimensions { get; } = new List<Dimension>();

        /// <summary> 
        /// Key: role_URI values for XBRL has-hypercube arcs defined in the DTS, value referenced hypercube. 
        /// </summary>
        public DictionaryMap<HasHypercube> HasHypercubes { get; } = new DictionaryMap<HasHypercube>();

        /// <summary> 
        /// Key: role_URI values for XBRL hypercube-dimension arcs defined in the DTS, value referenced dimension. 
        /// </summary>
        public DictionaryMap<HypercubeDimension> HypercubeDimensions { get; } = new DictionaryMap<HypercubeDimension>();

        /// <summary> 
        /// Key: role_URI values for XBRL dimmension-domain arcs defined in the DTS, value referenced domain.
        /// </summary>
        public DictionaryMap<DimensionDomain> DimensionDomains { get; } = new DictionaryMap<DimensionDomain>();

        /// <summary>
        /// Key: role_URI values for XBRL dimension-default arcs defined in the DTS, value referenced default.
        /// </summary>
        public DictionaryMap<DimensionDefault> DimensionDefaults { get; } = new DictionaryMap<DimensionDefault>();

        /// <summary>
        /// Key: role_URI values for XBRL domain-member arcs defined in the DTS, value referenced member.
        /// </summary>
        public DictionaryMap<DomainMember> DomainMembers { get; } = new DictionaryMap<DomainMember>();

        /// <summary>
        /// Primary items and the primary items inheriting their dimensional relationships.
        /// </summary>
        public List<Inheritance> Inheritances { get; } = new List<Inheritance>();

        /// <summary>
        /// XBRL Dimensional Relationship Sets defiend in the DTS.
        /// </summary>
        public List<DimensionalRelationshipSet> DimensionalRelationshipSets { get; } = new List<DimensionalRelationshipSet>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DTSDimension"/> class with the given parameters.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        public DTSDimension(DTS dts)
        {
            // The order matters: arc discovery resolves arcs against the Hypercubes and Dimensions
            // lists filled first, and relationship-set building reads the maps that discovery
            // fills, so swapping the calls would leave lookups returning null or empty lists.
            BuildDimensionalTaxonomy(dts);   //Dimensional items, not dimensional relationships
            DiscoveryDimensionalRelationshipSets(dts);
            BuildDimensionalRelationshipSets();
        }

        /// <summary>
        /// Builds the dimensional taxonomy.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        private void BuildDimensionalTaxonomy(DTS dts)
        {
            // Concepts in any other substitution group are ignored. A concept listed twice would
            // be wrapped twice, and GetHypercubeById or GetDimensionById would return only the
            // first wrapper.
            foreach (Concept c in dts.Concepts)
            {
                if (c.SubstitutionGroup == EnumSubstitutionGroup.hypercubeItem)
                {
                    Hypercubes.Add(new Hypercube(c));
                }
                else if (c.SubstitutionGroup == EnumSubstitutionGroup.dimensionItem)
                {
                    Dimensions.Add(new Dimension(c));
                }
            }
        }

        /// <summary>
        /// Discoveries the dimensional relationship sets.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        private void DiscoveryDimensionalRelationshipSets(DTS dts)
        {
            // Only networks whose first tuple element is "definitionLink" are used. The second
            // element is the network role, used below as the map key and SourceRole, and the
            // fourth is the arcrole.
            foreach (NetworkGraph networkGraph in dts.NetworkGraphs)
            {
                if (networkGraph.TupleNG.Item1.Equals("definitionLink"))
                {
                    // All five discovery methods get every definition network, but each one first
                    // compares the arcrole with its own fixed URIs. These URI sets do not overlap,
                    // so at most one method acts on a given network.
                    DiscoveryHasHypercubeArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryHypercubeDimensionArcs(networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDimensionDomainArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDomainMemberArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDimensionDefaultArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                }
            }
        }

        /// <summary>
        /// Discoveries the has hypercube arcs.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        /// <param name="networkGraph">The linkbase network graph.</param>
        /// <param name="arcRoleType">The arcrole type.</param>
        private void DiscoveryHasHypercubeArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            // Both the all and notAll arcroles produce HasHypercube entries; the two differ only
            // through the ArcCR kept on the entry.
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/all") || arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/notAll"))
            {
                foreach (var arc in networkGraph.NetworkRelationships)
                {
                    // An entry is created for every arc and added to the map further down even
                    // when the target is not a known hypercube. In that case it keeps no
                    // hypercube, roles or primary item.
                    HasHypercube hasHypercube = new HasHypercube();
                    Locator toLocator = arc.ExtendedLinkParent.GetLocator(arc.ToId);
                    Hypercube hc = GetHypercubeById(toLocator.HrefResourceId);
                    if (hc != null)
                    {
                        hasHypercube.Hypercube = hc;
                        hasHypercube.SourceRole = networkGraph.TupleNG.Item2;
                        hasHypercube.TargetRole = arc.TargetRole;
                        // EffectiveRole is the network role when the arc has no targetRole, and
                        // otherwise the target role's absolute URI. For example, an arc in network
                        // R1 with targetRole R2 gets EffectiveRole R2, while a plain arc in R1
                        // gets R1.
                        hasHypercube.EffectiveRole = arc.TargetRole == null ? hasHypercube.SourceRole : hasHypercube.TargetRole.AbsoluteUri;
                        hasHypercube.ArcCR = arc;
                        Locator fromLocator = arc.ExtendedLinkParent.GetLocator(arc.FromId);
                        // The primary item is the concept at the arc's source locator; it later
                        // drives inheritance discovery.
                        hasHypercube.PrimaryItem = dts.GetConceptByID(fromLocator.HrefResourceId);
                    }

                    // The key is the network role, not EffectiveRole. Each key holds a list of
                    // entries that BuildDimensionalRelationshipSets iterates, so one role can
                    // carry several has-hypercube arcs.
                    HasHypercubes.Add(networkGraph.TupleNG.Item2, hasHypercube);
                }
            }
        }

        /// <summary>
        /// Discoveries the hypercube dimension arcs.
        /// </summary>
        /// <param name="networkGraph">The linkbase network graph.</param>
        /// <param name="arcRoleType">The arcrole type.</param>
        private void DiscoveryHypercubeDimensionArcs(NetworkGraph networkGraph, string arcRoleType)
        {
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/hypercube-dimension"))
            {
                foreach (var arc in networkGraph.NetworkRelationships)
                {
                    // As with has-hypercube arcs, an entry is stored for every arc. It gets a
                    // hypercube and roles only when the source is a known hypercube, and a
                    // dimension only when the target is also a known dimension.
                    HypercubeDimension dimensional = new HypercubeDimension();
                    Locator fromLocator = arc.ExtendedLinkParent.GetLocator(arc.FromId);
                    Hypercube hc = GetHypercubeById(fromLocator.HrefResourceId);
                    if (hc != null)
                    {
                        dimensional.Hypercube = hc;
                        dimensional.SourceRole = networkGraph.TupleNG.Item2;
                        dimensional.TargetRole = arc.TargetRole;
                        // This uses the same rule as the has-hypercube case: the network role when
                        // there is no targetRole, otherwise the target role's absolute URI.
                        dimensional.EffectiveRole = arc.TargetRole == null ? dimensional.SourceRole : dimensional.TargetRole.AbsoluteUri;
                        dimensional.ArcCR = arc;
                        Locator toLocator = arc.ExtendedLinkParent.GetLocator(arc.ToId);
                        Dimension d = GetDimensionById(toLocator.HrefResourceId);
                        if (d != null)
                        {
                            dimensional.Dimension = d;
                        }
                    }

                    HypercubeDimensions.Add(networkGraph.TupleNG.Item2, dimensional);
                }
            }
        }

        /// <summary>
        /// Discoveries the dimension domain arcs.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        /// <param name="networkGraph">The linkbase network graph.</param>
        /// <param name="arcRoleType">The arcrole type.</param>
        private void DiscoveryDimensionDomainArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/dimension-domain"))
            {
                foreach (var arc in networkGraph.NetworkRelationships)
                {
                    // The source must be a known dimension for the entry to be filled. Otherwise
                    // an empty entry, with no dimension or domain concept, is still stored under
                    // the role.
                    DimensionDomain dimensionDomain = new DimensionDomain();
                    Locator fromLocator = arc.ExtendedLinkParent.GetLocator(arc.FromId);
                    Dimension dimensionConcept = GetDimensionById(fromLocator.HrefResourceId);
                    if (dimensionConcept != null)
                    {
                        dimensionDomain.Dimension = dimensionConcept;
                        Locator toLocator = arc.ExtendedLinkParent.GetLocator(arc.ToId);
                        // The domain concept is looked up among all DTS concepts, not among the
                        // dimensions, so any concept can serve as a domain.
                        Concept domainConcept = dts.GetConceptByID(toLocator.HrefResourceId);
                        dimensionDomain.DomainConcept = domainConcept;
                        dimensionDomain.SourceRole = networkGraph.TupleNG.Item2;
                        dimensionDomain.TargetRole = arc.TargetRole;
                        dimensionDomain.EffectiveRole = arc.TargetRole == null ? dimensionDomain.SourceRole : dimensionDomain.TargetRole.AbsoluteUri;
                        dimensionDomain.ArcCR = arc;
                    }

                    DimensionDomains.Add(networkGraph.TupleNG.Item2, dimensionDomain);
                }
            }
        }

        /// <summary>
        /// Discoveries the domain member arcs.
        /// </summary>
        /// <param name="dts">The Discoverable Taxonomy Set (DTS).</param>
        /// <param name="networkGraph">The linkbase network graph.</param>
        /// <param name="arcRoleType">The arcrole type.</param>
        private void DiscoveryDomainMemberArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/domain-member"))
            {
                foreach (var arc in networkGraph.NetworkRelationships)
                {
                    // Unlike the other discovery methods, domain-member arcs are stored without
                    // checking that their source or target belongs to a known hypercube or
                    // dimension.
                    Locator fromLocator = arc.ExtendedLinkParent.GetLocator(arc.FromId);
                    Locator toLocator = arc.ExtendedLinkParent.GetLocator(arc.ToId);
                    Concept domainConcept = dts.GetConceptByID(fromLocator.HrefResourceId);
                    Concept memberConcept = dts.GetConceptByID(toLocator.HrefResourceId);

                    DomainMember domainMember = new DomainMember(domainConcept, memberConcept);
                    domainMember.SourceRole = networkGraph.TupleNG.Item2;
                    domainMember.TargetRole = arc.TargetRole;
                    domainMember.EffectiveRole = arc.TargetRole == null ? domainMember.SourceRole : domainMember.TargetRole.AbsoluteUri;
                    domainMember.ArcCR = arc;
                    bool usable;
                    // A missing usable attribute counts as true. bool.TryParse accepts only "true"
                    // or "false", ignoring case; any other text, such as "1", fails to parse and
                    // leaves usable false.
                    bool.TryParse(arc.Usable ?? "true", out usable);
                    domainMember.Usable = usable;

                    DomainMembers.Add(networkGraph.TupleNG.Item2, domainMember);
                }
            }
        }

        /// <summary>
        /// Records dimension-default arcs, reading the locators directly from the arc rather than
        /// through its extended link. An entry is stored only when the source is a known dimension,
        /// and TargetRole and EffectiveRole are left unset.
        /// </summary>
        private void DiscoveryDimensionDefaultArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/dimension-default"))
            {
                // Each arc that names a known dimension gets its own default entry.
                foreach (var arc in networkGraph.NetworkRelationships)
                {
                    DimensionDefault dd = new DimensionDefault();
                    Concept defaultConcept = dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                    Dimension d = GetDimensionById(arc.FromLocator.HrefResourceId);
                    if (d != null)
                    {
                        dd.Dimension = d;
                        dd.SourceRole = networkGraph.TupleNG.Item2;
                        dd.ArcCR = arc;
                        // The default concept is written onto the shared Dimension object, so when
                        // several default arcs name the same dimension, the one processed last
                        // wins.
                        d.DefaultConcept = defaultConcept;
                        DimensionDefaults.Add(networkGraph.TupleNG.Item2, dd);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Dimensional Relationship Sets (DRS).
        /// </summary>
        private void BuildDimensionalRelationshipSets()
        {
            // Each distinct network role that holds has-hypercube arcs becomes one DRS. Each
            // has-hypercube arc in that role yields one consecutive-relationships set inside it.
            foreach (string key in HasHypercubes.Keys)
            {
                DimensionalRelationshipSet networkDimensional = new DimensionalRelationshipSet() { DRSRole = key };
                foreach (HasHypercube has in HasHypercubes[key])
                {
                    ConsecutiveRelationshipsSet consecutiveNetwork = new ConsecutiveRelationshipsSet() { HasHypercube = has };
                    // The has-hypercube arc is the first arc added to the DRS arc set; the
                    // searches below append the arcs that chain from it.
                    networkDimensional.ArcRelationshipSet.Add(has.ArcCR);
                    // find hypercube-dimension
                    SearchConsecutiveRelationshipsHypercubeDimension(networkDimensional, has, consecutiveNetwork);

                    // These calls depend on order. The dimension-domain and dimension-default
                    // searches read crs.HypercubeDimensions, which the hypercube-dimension search
                    // fills, and the domain-member search reads crs.DimensionDomains, which the
                    // dimension-domain search fills.
                    SearchConsecutiveRelationshipsDimensionDomain(networkDimensional, consecutiveNetwork);
                    SearchConsecutiveRelationshipsDimensionDefault(networkDimensional, consecutiveNetwork);
                    SearchConsecutiveRelationshipsDomainMember(networkDimensional, consecutiveNetwork);

                    networkDimensional.ConsecutiveRelationshipsSets.Add(consecutiveNetwork);
                }
                DimensionalRelationshipSets.Add(networkDimensional);
            }
            // Inheritance discovery reads the finished DimensionalRelationshipSets, so it has to
            // run after the loop.
            DiscoveryPrimaryItemsInherited();
        }

        /// <summary>
        /// For each DRS, each distinct primary item of its has-hypercube arcs gets an Inheritance
        /// listing every concept below it on domain-member arcs, starting in the DRS role. A
        /// primary item with no such descendants gets no Inheritance entry.
        /// </summary>
        private void DiscoveryPrimaryItemsInherited()
        {
            foreach (DimensionalRelationshipSet drs in DimensionalRelationshipSets)
            {
                // Distinct relies on the default equality of Concept, so two has-hypercube arcs
                // sharing one primary item object yield one Inheritance.
                foreach (var primaryItem in drs.ConsecutiveRelationshipsSets.Select(p => p.HasHypercube.PrimaryItem).Distinct())
                {
                    Inheritance inheritance = new Inheritance() { PrimaryItem = primaryItem };
                    List<Concept> descendents = GetAllDescendents3(primaryItem, drs.DRSRole);
                    if (descendents.Count > 0)
                    {
                        inheritance.SourceRole = drs.DRSRole;
                        inheritance.PrimaryItemsInherited.AddRange(descendents);
                        Inheritances.Add(inheritance);
                    }
                }
            }
        }

        /// <summary>
        /// Walks domain-member arcs down from member. For each arc in the given role whose domain
        /// id equals member's id, it adds the target and recurses, into the arc's target role when
        /// set or else the same role. Usable is not checked. Example in role R with arcs A→B, B→C
        /// and A→D: the call for A adds B, recursion from B adds C, then A→D adds D, giving [B, C,
        /// D].
        /// </summary>
        private List<Concept> GetAllDescendents3(Concept member, string sourceRole)
        {
            List<Concept> results = new List<Concept>();
            foreach (DomainMember dm in DomainMembers[sourceRole])
            {
                // The Contains test looks only at this call's own list, so it stops a member being
                // added twice from the same parent. The same concept can still come back through a
                // deeper recursion.
                if (dm.Domain.Id.Equals(member.Id) && !results.Contains(dm.Member))
                {
                    results.Add(dm.Member);

                    if (dm.TargetRole != null)
                    {
                        results.AddRange(GetAllDescendents3(dm.Member, dm.TargetRole.AbsoluteUri));
                    }
                    else
                    {
                        results.AddRange(GetAllDescendents3(dm.Member, sourceRole));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Climbs from member to its domains within one arc list. Each arc whose member id matches
        /// adds its domain and recurses from that domain. Example with A→B and B→C: ancestors of C
        /// are [B, A]. There is no duplicate check, so a concept reached by two paths appears
        /// twice.
        /// </summary>
        private List<Concept> GetAllAncestors(Concept member, List<DomainMember> domainMemberList)
        {
            List<Concept> results = new List<Concept>();
            foreach(DomainMember dm in domainMemberList)
            {
                if(dm.Member.Id.Equals(member.Id))
                {
                    results.Add(dm.Domain);
                    results.AddRange(GetAllAncestors(dm.Domain, domainMemberList));
                }
            }

            return results;
        }

        /// <summary>
        /// Searches the consecutive relationships hypercube-dimensions that conform
        /// the relationships of the <see cref="DimensionalRelationshipSet"/>.
        /// </summary>
        /// <param name="drs">The Dimensional Relationship Set (DRS).</param>
        /// <param name="hasHypercube">The has hypercube.</param>
        /// <param name="crs">The Consecutive Relationships Set (CRS).</param>
        private void SearchConsecutiveRelationshipsHypercubeDimension(DimensionalRelationshipSet drs, HasHypercube hasHypercube, ConsecutiveRelationshipsSet crs)
        {
            // Scans the hypercube-dimension entries of every role, not only the DRS role. The role
            // test below is what ties an entry to this has-hypercube arc.
            foreach (string key in HypercubeDimensions.Keys)
            {
                foreach (HypercubeDimension hypercubeDimension in HypercubeDimensions[key])
                {
                    // validate the hypercube targetRole
                    if (hasHypercube.Hypercube.Concept.Id.Equals(hypercubeDimension.Hypercube.Concept.Id))
                    {
                        // Chaining rule: the hypercube-dimension arc must sit in the network named
                        // by the has-hypercube's targetRole, or in the has-hypercube's own network
                        // when it has none. Example: has-hypercube in R1 with targetRole R2 only
                        // accepts hypercube-dimension arcs from network R2.
                        if (hasHypercube.TargetRole == null ?
                            hasHypercube.SourceRole.Equals(hypercubeDimension.SourceRole) :
                            hasHypercube.TargetRole.Equals(hypercubeDimension.SourceRole))
                        {
                            crs.HypercubeDimensions.Add(hypercubeDimension);
                            drs.ArcRelationshipSet.Add(hypercubeDimension.ArcCR);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the consecutive relationships dimension-domains that conform the
        /// relationships of the <see cref="DimensionalRelationshipSet"/>.
        /// </summary>
        /// <param name="drs">The Dimensional Relationship Set (DRS).</param>
        /// <param name="crs">The Consecutive Relationships Set (CRS).</param>
        private void SearchConsecutiveRelationshipsDimensionDomain(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            // For each hypercube-dimension already in this CRS, this finds dimension-domain
            // entries for the same dimension whose network continues the role chain. Each match
            // contributes its domain concept to crs.Members and its arc to the DRS.
            foreach (HypercubeDimension hypercubeDimension in crs.HypercubeDimensions)
            {
                foreach (string key in DimensionDomains.Keys)
                {
                    foreach (DimensionDomain dimensionDomain in DimensionDomains[key])
                    {
                        // validate that the hypercude dimension exits on the dimension domain
                        if (hypercubeDimension.Dimension.Concept.Id.Equals(dimensionDomain.Dimension.Concept.Id))
                        {
                            // validate the arc role
                            if (hypercubeDimension.TargetRole == null ?
                                hypercubeDimension.SourceRole.Equals(dimensionDomain.SourceRole) :
                                hypercubeDimension.TargetRole.Equals(dimensionDomain.SourceRole))
                            {
                                // Both the entry and its domain concept are recorded:
                                // crs.DimensionDomains drives the domain-member search, and
                                // crs.Members collects the concepts.
                                crs.DimensionDomains.Add(dimensionDomain);
                                crs.Members.Add(dimensionDomain.DomainConcept);

                                drs.ArcRelationshipSet.Add(dimensionDomain.ArcCR);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same matching and chaining rule as the dimension-domain search, but a matching
        /// default arc is only added to the DRS arc set. The default concept is not added to
        /// crs.Members.
        /// </summary>
        private void SearchConsecutiveRelationshipsDimensionDefault(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            foreach (HypercubeDimension hypercubeDimension in crs.HypercubeDimensions)
            {
                foreach (string key in DimensionDefaults.Keys)
                {
                    foreach (DimensionDefault dimensionDefault in DimensionDefaults[key])
                    {
                        if (hypercubeDimension.Dimension.Concept.Id.Equals(dimensionDefault.Dimension.Concept.Id))
                        {
                            if (hypercubeDimension.TargetRole == null ?
                               hypercubeDimension.SourceRole.Equals(dimensionDefault.SourceRole) :
                               hypercubeDimension.TargetRole.Equals(dimensionDefault.SourceRole))
                            {
                                drs.ArcRelationshipSet.Add(dimensionDefault.ArcCR);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the consecutive relationships domain-members that conform the relationships
        /// of the <see cref="DimensionalRelationshipSet"/>.
        /// </summary>
        /// <param name="drs">The Dimensional Relationship Set (DRS).</param>
        /// <param name="crs">The Consecutive Relationships Set (CRS).</param>
        private void SearchConsecutiveRelationshipsDomainMember(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            // For each dimension-domain in this CRS, this collects the domain-member arcs that
            // start at its domain concept within the consecutive role. It then expands below each
            // matched member either in the same role list or in the role its targetRole names.
            foreach (DimensionDomain domain in crs.DimensionDomains)
            {
                foreach (string key in DomainMembers.Keys)
                {
                    List<DomainMember> domainMembers = DomainMembers[key];
                    // first validate the domain target role
                    foreach (DomainMember domainMember in domainMembers)
                    {
                        // Dimension-domain entries made for unknown dimensions have no domain
                        // concept and are skipped here. Domain-member entries with an unresolved
                        // domain are skipped as well.
                        if (domain.DomainConcept != null)
                        {
                            if (domainMember.Domain != null)
                            {
                                // to main domain
                                if (domain.DomainConcept.Id.Equals(domainMember.Domain.Id))
                                {
                                    // Chaining rule: a domain-member arc belongs to this CRS only
                                    // if it sits in the network named by the dimension-domain's
                                    // targetRole, or in the dimension-domain's own network when it
                                    // has none.
                                    if (domain.TargetRole == null ?
                                        domain.SourceRole.Equals(domainMember.SourceRole) :
                                        domain.TargetRole.Equals(domainMember.SourceRole))
                                    {
                                        crs.DomainMembers.Add(domainMember);
                                        crs.Members.Add(domainMember.Member);

                                        drs.ArcRelationshipSet.Add(domainMember.ArcCR);

                                        // Descendants are expanded within the current role for
                                        // arcs with no target role; an unusable arc still adds
                                        // its own member above.
                                        if (domainMember.TargetRole == null)
                                        {
                                            // The arcs go to crs.DomainMembers and the concepts to
                                            // crs.Members. Neither walk checks Usable or the
                                            // target roles of deeper arcs, and crs.Members can
                                            // hold the same concept more than once.
                                            crs.DomainMembers.AddRange(GetAllDescendents(domainMember.Member, domainMembers));
                                            crs.Members.AddRange(GetAllDescendents2(domainMember.Member, domainMembers));
                                        }

                                        if (domainMember.TargetRole != null)
                                        {
                                            // With a target role, the chain moves to that role's
                                            // domain-member arcs, taking the usable arcs there
                                            // that start at this member.
                                            if (DomainMembers.Keys.Contains(domainMember.TargetRole.AbsoluteUri))
                                            {
                                                // Only one role switch happens here. Descendants in
                                                // the target role are gathered from that role's list
                                                // alone, so a further targetRole on a deeper arc is
                                                // not followed.
                                                List<DomainMember> domainMembersTargetRole = DomainMembers[domainMember.TargetRole.AbsoluteUri];
                                                foreach (DomainMember domainMemberTarget in domainMembersTargetRole)
                                                {
                                                    if (domainMemberTarget.Usable && domainMemberTarget.Domain.Id.Equals(domainMember.Member.Id))
                                                    {
                                                        crs.DomainMembers.Add(domainMemberTarget);
                                                        crs.DomainMembers.AddRange(GetAllDescendents(domainMemberTarget.Member, domainMembersTargetRole));

                                                        drs.ArcRelationshipSet.Add(domainMemberTarget.ArcCR);

                                                        crs.Members.Add(domainMemberTarget.Member);
                                                        crs.Members.AddRange(GetAllDescendents2(domainMemberTarget.Member, domainMembersTargetRole));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first collection of the arcs below member within one list. Example with A→B and
        /// B→C: the call for A returns [A→B, B→C]. The Contains test only keeps this call from
        /// adding the same arc twice.
        /// </summary>
        private List<DomainMember> GetAllDescendents(Concept member, List<DomainMember> domainMemberList)
        {
            List<DomainMember> results = new List<DomainMember>();
            foreach (DomainMember dm in domainMemberList)
            {
                if (dm.Domain.Id.Equals(member.Id) && !results.Contains(dm))
                {
                    results.Add(dm);
                    results.AddRange(GetAllDescendents(dm.Member, domainMemberList));
                }
            }
            return results;
        }

        /// <summary>
        /// Same walk as the arc version, but it returns the member concepts and checks for
        /// duplicates by concept. Example with A→B and B→C: the call for A returns [B, C].
        /// </summary>
        private List<Concept> GetAllDescendents2(Concept member, List<DomainMember> domainMemberList)
        {
            List<Concept> results = new List<Concept>();
            foreach (DomainMember dm in domainMemberList)
            {
                if (dm.Domain.Id.Equals(member.Id) && !results.Contains(dm.Member))
                {
                    results.Add(dm.Member);

                    results.AddRange(GetAllDescendents2(dm.Member, domainMemberList));
                }
            }
            return results;
        }


        //I have to find the full tree of child members
        private List<Concept> GetAllDescendents(DTS dts, Locator locator, ArcRole arcRole)
        {
            List<Concept> results = new List<Concept>();
            foreach (Arc arc in locator.OutArcs)
            {
                if (arc.RoleType == arcRole && arc.TargetRole == null)
                {
                    Concept c = dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                    results.Add(c);
                    results.AddRange(GetAllDescendents(dts, arc.ToLocator, arcRole));
                }
            }
            return results;
        }

        /// <summary>
        /// Gets the hypercube by identifier.
        /// </summary>
        /// <param name="id">The hypercube identifier.</param>
        private Hypercube GetHypercubeById(string id)
        {
            // Linear scan that returns the first hypercube with an equal concept id, or null. The
            // discovery methods read null as "not a hypercube" and skip filling the entry.
            foreach (Hypercube hc in Hypercubes)
            {
                if (hc.Concept.Id.Equals(id))
                {
                    return hc;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the dimension by identifier.
        /// </summary>
        /// <param name="id">The dimension identifier.</param>
        private Dimension GetDimensionById(string id)
        {
            // Linear scan that returns the first dimension with an equal concept id, or null.
            // Callers use null to skip arcs whose source or target is not a dimension.
            foreach (Dimension dim in Dimensions)
            {
                if (dim.Concept.Id.Equals(id))
                {
                    return dim;
                }
            }
            return null;
        }

        /// <summary>
        /// Clear all loaded dimensional relationships.
        /// </summary>
        public void Clear()
        {
            // Empties the collected items and arc maps. DimensionalRelationshipSets and the
            // answers cached by IsMemberAppliedForDim are left as they are.
            Hypercubes?.Clear();
            Dimensions?.Clear();
            HasHypercubes?.Clear();
            HypercubeDimensions?.Clear();
            DimensionDomains?.Clear();
            DimensionDefaults?.Clear();
            DomainMembers?.Clear();
            Inheritances?.Clear();
        }

        /// <summary>
        /// Cache keyed by dimension, then by member, holding the answer IsMemberAppliedForDim
        /// computed for that pair.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, bool>> dimensionToMemberAppliedDict = new Dictionary<string, Dictionary<string, bool>>();

        private void CheckMemberAppliedForDim(string dimension, string member, out bool verified, out bool applied)
        {
            // verified reports whether a cached answer exists. When it is false, applied is also
            // false and carries no meaning, so callers must test verified first.
            verified = false;
            applied = false;
            if (this.dimensionToMemberAppliedDict.TryGetValue(dimension, out var memberToApplied))
            {
                if (memberToApplied.TryGetValue(member, out var isMemberAppliedForDim))
                {
                    applied = isMemberAppliedForDim;
                    verified = true;
                    return;
                }
            }
        }

        private void SetMemberAppliedForDim(string dimension, string member, bool applied)
        {
            // The inner dictionary is created the first time a dimension is seen. After that, a
            // member's value is added or overwritten, so the latest answer replaces an older one.
            if (!this.dimensionToMemberAppliedDict.TryGetValue(dimension, out var memberToApplied))
            {
                memberToApplied = new Dictionary<string, bool>();
                this.dimensionToMemberAppliedDict.Add(dimension, memberToApplied);
            }
            if (!memberToApplied.TryGetValue(member, out _))
            {
                memberToApplied.Add(member, applied);
            }
            else
            {
                memberToApplied[member] = applied;
            }
        }

        public bool IsMemberAppliedForDim(string dimension, string member)
        {
            // A cached answer, positive or negative, is returned without walking the maps again.
            CheckMemberAppliedForDim(dimension, member, out var verified, out var applied);

            if (verified)
            {
                return applied;
            }

            // A member counts as applied when it is the domain of a dimension-domain arc of this
            // dimension, matched by local name, or lies below such a domain on the domain-member
            // arcs of one role.
            List<Concept> domains = new List<Concept>();
            foreach (string key in DimensionDomains.Keys)
            {
                foreach (DimensionDomain domain in DimensionDomains[key])
                {
                    // Entries whose source is not a known dimension have no domain concept.
                    if (domain.Dimension?.QName.LocalName != dimension.GetLocalName())
                    {
                        continue;
                    }
                    // Every domain of the dimension is kept for the ancestor test below, whether
                    // or not its name equals member. A return on an earlier match simply ends the
                    // collection.
                    domains.Add(domain.DomainConcept);
                    // The member is compared with Qname.Name here but with Name in the
                    // domain-member loop below; each comparison uses the string exactly as passed.
                    if (domain.DomainConcept.Qname.Name == member)
                    {
                        SetMemberAppliedForDim(dimension, member, true);

                        return true;
                    }
                }
            }

            foreach (string key in DomainMembers.Keys)
            {
                List<DomainMember> domainMembers = DomainMembers[key];

                foreach (DomainMember domainMember in domainMembers)
                {
                    // Ancestors are searched only within the same role list as the matching arc.
                    // Example: dimension-domain Dim→Dom, and in one role Dom→M1 and M1→M2. A query
                    // for M2 finds the M1→M2 arc, its ancestors [M1, Dom] include Dom, and the
                    // answer is true.
                    if (domainMember.Member.Name == member && GetAllAncestors(domainMember.Member, domainMembers).Any(domains.Contains))
                    {
                        SetMemberAppliedForDim(dimension, member, true);

                        return true;
                    }
                }
            }

            // A negative answer is cached too, so the walk runs at most once for each dimension
            // and member pair.
            SetMemberAppliedForDim(dimension, member, false);

            return false;
        }


        /// <summary>
        /// Gets all descendents of the current <paramref name="domain"/>.
        /// </summary>
        /// <param name="domain">The member or domain to get the descendents from.</param>
        /// <param name="crs">The consecutive relationships set.</param>
        /// <returns>The list of members.</returns>
        private List<Concept> GetAllDescendents(Concept domain, ConsecutiveRelationshipsSet crs)
        {
            // Collects member concepts below domain using only the usable arcs already in the CRS,
            // depth-first. Example with usable A→B and unusable B→C: the call for A returns [B].
            List<Concept> results = new List<Concept>();
            foreach (DomainMember dm in crs.DomainMembers)
            {
                if (dm.Usable && dm.Domain.Id.Equals(domain.Id))
                {
                    results.Add(dm.Member);
                    results.AddRange(GetAllDescendents(dm.Member, crs));
                }
            }
            return results;
        }

    }
}
