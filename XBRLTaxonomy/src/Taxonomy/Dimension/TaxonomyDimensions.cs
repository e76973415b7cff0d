/*
 * Builds a taxonomy's dimensional model in one pass over its definition links. Each all or notAll
 * arc links a primary item concept to a hypercube concept. The hypercube is resolved from
 * Hypercubes, in either the arc's own link or a link of its target role, and is added to the
 * primary item from PrimaryItems. Each dimension-default arc records a default member in
 * DefaultMembers. DimensionMembers and DefaultMembers are passed into hypercube resolution, so the
 * loop fills them as a side effect. Any unresolved locator stops construction with a
 * TaxonomyException.
 */
using Microsoft.Extensions.Logging;
using XBRLTaxonomy.Exceptions;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    public class TaxonomyDimensions
    {
        public DefaultMembersCollection DefaultMembers { get; } = new DefaultMembersCollection();
        public PICollection PrimaryItems { get; } = new PICollection();
        internal DimensionMembersCollection DimensionMembers { get; } = new DimensionMembersCollection();
        internal HCCollections Hypercubes { get; } = new HCCollections();
        internal TaxonomyDimensions(ITaxonomyXBRL taxonomy)
        {
            // Цикл по линкам
            var links = taxonomy.Links.Where(p => p.ExtendedLink is definitionLink);
            foreach (var link in links)
            {
                var arcs = link.Children.Where(p => p is DefinitionArc).Cast<DefinitionArc>();
                foreach (var arc in arcs)
                {
                    // Only the all, notAll and dimension-default arcroles are handled, and arcs
                    // with any other arcrole are skipped.
                    if (arc.Arcrole == "http://xbrl.org/int/dim/arcrole/all" || arc.Arcrole == "http://xbrl.org/int/dim/arcrole/notAll")
                    {
                        var notAll = arc.Arcrole == "http://xbrl.org/int/dim/arcrole/notAll";
                        // Only the first Locator carrying the arc's from or to label is used, even
                        // when several share it.
                        var locator1 = taxonomy.GetElementByLabelInsideLink(link, arc.From).OfType<Locator>().FirstOrDefault();
                        var locator2 = taxonomy.GetElementByLabelInsideLink(link, arc.To).OfType<Locator>().FirstOrDefault();
                        var concept1 = TryGetConcept(taxonomy, locator1);
                        var concept2 = TryGetConcept(taxonomy, locator2);
                        // Both ends must resolve. The message reports the link role, arcrole,
                        // labels, hrefs and which side was found.
                        if (concept1 == null || concept2 == null)
                        {
                            throw new TaxonomyException(
                                "TaxonomyDimensions: не удалось разрешить locator в концепт. " +
                                $"LinkRole='{link.Role}', Arcrole='{arc.Arcrole}', " +
                                $"From='{arc.From}', To='{arc.To}', " +
                                $"Locator1Href='{locator1?.Href}', ConceptFound='{concept1 != null}', " +
                                $"Locator2Href='{locator2?.Href}', HcConceptFound='{concept2 != null}'. " +
                                "Вероятная причина: не загружена XSD схема, на которую ссылается linkbase locator.");
                        }

                        HypercubeBase hc = null;
                        // With a target role, the links of that role are searched for one holding
                        // a locator to the hypercube concept, and the first match is used.
                        if (!string.IsNullOrEmpty(arc.TargetRole))
                        {
                            // ищем концепт в линках с  targetRule
                            foreach (var link2 in taxonomy.GetTaxonomyLinkByRole(arc.TargetRole).Where(p => p.ExtendedLink is definitionLink))
                            {
                                var res = taxonomy.GetLocatorByHref(link2, concept2.Href);
                                if (res != null && res.Any())
                                {
                                    hc = Hypercubes.GetHC(taxonomy, DimensionMembers, DefaultMembers, link2, concept2, notAll, arc.Closed);
                                    break;
                                }
                            }

                            // A target role with no link locating the hypercube is an error, not a
                            // fallback to the current link.
                            if (hc == null)
                            {
                                throw new Exception("Не найден куб для концепта " + concept2.Name + " для targetRole = " + arc.TargetRole);
                            }
                        }
                        else
                        {
                            // Without a target role, the hypercube is resolved within the current
                            // link.
                            hc = Hypercubes.GetHC(taxonomy, DimensionMembers, DefaultMembers, link, concept2, notAll, arc.Closed);
                        }

                        // concept1 is the primary item side of the arc and concept2 the hypercube
                        // side. The resolved hypercube is added to the primary item obtained for
                        // concept1 within this link.
                        PrimaryItems.GetPI(taxonomy, link, concept1).AddHC(hc);
                    }
                    else if (arc.Arcrole == "http://xbrl.org/int/dim/arcrole/dimension-default")
                    {
                        var locator3 = taxonomy.GetElementByLabelInsideLink(link, arc.From).OfType<Locator>().FirstOrDefault();
                        var locator4 = taxonomy.GetElementByLabelInsideLink(link, arc.To).OfType<Locator>().FirstOrDefault();
                        var concept3 = TryGetConcept(taxonomy, locator3);
                        var concept4 = TryGetConcept(taxonomy, locator4);
                        if (concept3 == null || concept4 == null)
                        {
                            throw new TaxonomyException(
                                "TaxonomyDimensions: не удалось разрешить dimension-default locator в концепт. " +
                                $"LinkRole='{link.Role}', " +
                                $"From='{arc.From}', To='{arc.To}', " +
                                $"Locator3Href='{locator3?.Href}', DimensionConceptFound='{concept3 != null}', " +
                                $"Locator4Href='{locator4?.Href}', DefaultMemberConceptFound='{concept4 != null}'. " +
                                "Вероятная причина: не загружена XSD схема, на которую ссылается linkbase locator.");
                        }

                        // The arc's from side is the dimension and its to side the default member,
                        // and only their qualified names are stored.
                        DefaultMembers.AddMember(concept3.Qname, concept4.Qname);
                    }
                }
            }
        }

        private static IConcept TryGetConcept(ITaxonomyXBRL taxonomy, Locator locator)
        {
            // Returns null for a missing locator or a blank href, and also when no element at that
            // href is an IConcept. The caller then raises the descriptive error.
            if (locator == null || string.IsNullOrWhiteSpace(locator.Href))
                return null;

            return taxonomy.GetElementByHref(locator.Href).OfType<IConcept>().FirstOrDefault();
        }
    }
}
