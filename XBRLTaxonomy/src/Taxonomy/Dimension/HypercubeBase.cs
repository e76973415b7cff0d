/*
 * Represents a hypercube as the set of its dimensions read from a definition link, and checks a
 * set of dimension members against them. The constructor reads every hypercube-dimension arc
 * leaving the cube concept, builds each target through HypercubeDimension.CreateHypercubeDimension
 * and stores it by qname. CheckHC requires every given member to fit its dimension and rejects
 * members of unknown dimensions when the cube is closed. A dimension that gets no member passes
 * only through an explicit default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XBRLTaxonomy.Taxonomy.Dimension;

/// <summary>
/// Base class for Hypercubes.
/// </summary>
public class HypercubeBase
{
    /// <summary>
    /// Used only while the constructor reads dimensions.
    /// </summary>
    private readonly ITaxonomyXBRL taxonomy;

    protected HypercubeBase(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcConcept, bool closed)
    {
        this.taxonomy = taxonomy;
        HCConcept = hcConcept;
        Closed = closed;
        ReadDimensions(dimensionMembers, defaultMembers, link, hcConcept);
    }

    /// <summary>
    /// Концепт гиперкуба
    /// </summary>
    public IConcept HCConcept { get; set; }
    /// <summary>
    /// Изолирован ли. Признак нужен чтобы отличать Closed от Exclusion
    /// </summary>
    public bool Closed { get; set; } = true;
    public Dictionary<XmlQualifiedName, HypercubeDimension> HypercubeDimensions { get; } = new Dictionary<XmlQualifiedName, HypercubeDimension>();

    public void AddDimension(HypercubeDimension hcd)
    {
        // Dictionary.Add throws when two arcs lead to the same dimension qname.
        HypercubeDimensions.Add(hcd.Qname, hcd);
    }

    private void ReadDimensions(
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcConcept)
    {
        // Every locator of the cube concept in the link is followed, not just the first.
        foreach (Locator locator in taxonomy.GetLocatorByHref(link, hcConcept.Href))
        {
            foreach (Arc arc in taxonomy.GetArcByStartLabel(link, locator.Label))
            {
                if (!(arc is DefinitionArc hyperDimensionArc
                      && hyperDimensionArc.Arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension"))
                    continue;

                if (!(taxonomy.GetElementByLabel(link, hyperDimensionArc.To)
                        .FirstOrDefault() is Concept hcdConcept)) continue;

                // With a targetRole, the dimension is read from the first definition link of that
                // role holding a locator for the dimension concept; if none holds one, an
                // exception is thrown.
                if (string.IsNullOrEmpty(hyperDimensionArc.TargetRole))
                    AddDimension(HypercubeDimension.CreateHypercubeDimension(taxonomy, dimensionMembers, defaultMembers, link, hcdConcept));
                else
                {
                    HypercubeDimension hypercubeDimension = null;
                    foreach (Link theLink2 in taxonomy
                        .GetTaxonomyLinkByRole(hyperDimensionArc.TargetRole)
                        .Where(
                            p => p.ExtendedLink
                                 is XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase.definitionLink))
                    {
                        List<Locator> locators
                            = taxonomy.GetLocatorByHref(theLink2, hcdConcept.Href);
                        if (locators != null && locators.Any())
                        {
                            hypercubeDimension = HypercubeDimension.CreateHypercubeDimension(taxonomy, dimensionMembers, defaultMembers, theLink2, hcdConcept);
                            break;
                        }
                    }

                    if (hypercubeDimension == null)
                    {
                        throw new Exception("Не найден элемент для концепта "
                                            + hcdConcept.Name
                                            + " для targetRole = "
                                            + hyperDimensionArc.TargetRole);
                    }
                    AddDimension(hypercubeDimension);
                }
            }
        }
    }

    /// <summary>
    /// Проверка валидности набора доменов и членов
    /// </summary>
    /// <param name="members"></param>
    /// <returns></returns>
    public virtual bool CheckHC(IEnumerable<DimensionMember> members)
    {
        // A copy, so striking covered dimensions leaves the cube's own dictionary unchanged.
        Dictionary<XmlQualifiedName, HypercubeDimension> dimensions = new Dictionary<XmlQualifiedName, HypercubeDimension>(HypercubeDimensions);
        foreach (var member in members)
        {
            // A member of one of the cube's dimensions must be valid for it, and that dimension is
            // then struck from the copy.
            if (HypercubeDimensions.TryGetValue(member.DimensionQname, out var hcDimension))
            {
                if (!hcDimension.CheckMember(member))
                    return false;
                
                dimensions.Remove(member.DimensionQname);
            }
            else if (Closed)
            {
                // In an open cube, members of other dimensions are ignored.
                return false;
            }
        }

        // Dimensions left here got no member, so each must be explicit with its default among its
        // effective members. Example: dimensions A (explicit, default a0 in its domain) and B
        // (typed) with members [A:a1]: A is struck, B remains and is typed, so the check fails.
        foreach (var v in dimensions.Values.ToArray())
        {
            if (!(v is HypercubeExplicitDimension) || !v.CheckMember(null))
                return false;
            dimensions.Remove(v.Qname);
        }

        // The loop either returns false or empties the copy, so reaching this line yields true.
        return !dimensions.Any();
    }
}
