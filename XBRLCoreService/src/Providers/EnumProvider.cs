/*
 * Reads enumeration values out of the definition linkbases of the shared TaxonomyReader.Taxonomy.
 * GetFieldEnumItems walks domain-member arcs from a concept's enumeration domain and returns each
 * member with its Russian standard and technical labels, plus a prefix-to-namespace map.
 * GetAxisEnumItems finds an open axis concept in definition links, may jump through a
 * hypercube-dimension target role, then walks dimension-domain and domain-member arcs. Its
 * candidates pass through GetEnumItemsFromElements and CheckEnumItemByFilter, which apply the
 * caller's filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLCoreDomain.Table;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Taxonomy.Aspect;
using XBRLTaxonomy.Taxonomy.Filters;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLCoreService.Providers;

internal sealed class EnumProvider
{
    /// <summary>
    /// Возвращает набор значений перечисления для заданного понятия и соответствующий словарь префиксов и пространств имен
    /// </summary>
    /// <param name="conceptFullName">Полное имя перечисления</param>
    /// <param name="isEnum2">Признак является ли перечисление перечислением 2</param>
    /// <returns>Кортеж, состоящий из идентификатора набора элементов перечисления, коллекции элементов перечисления и словаря префиксов и пространств имен</returns>
    internal (KeyValuePair<string, IList<EnumItem>> enumItems, Dictionary<string, string> prefixNsMap) GetFieldEnumItems(string conceptFullName, bool isEnum2)
    {
        // The concept supplies both the link role and the domain; the Enum properties win and the
        // Enum2 ones are used only when the first are null.
        var concept = TaxonomyReader.Taxonomy.GetConceptByName( conceptFullName );

        var itemsFromEnum = new List<EnumItem>();
        var resultDic = new Dictionary<string, string>();

        // Only definition links of that role are searched; items from every matching link are
        // appended to one list.
        foreach (var link in TaxonomyReader.Taxonomy.GetTaxonomyLinkByRole(concept.EnumLinkrole ?? concept.Enum2Linkrole).Where(p => p.ExtendedLink is definitionLink))
        {
            var domain = TaxonomyReader.Taxonomy.GetConceptByQname( concept.EnumDomain ?? concept.Enum2Domain );
            // Links holding no locator for the domain contribute nothing.
            var locator = TaxonomyReader.Taxonomy.GetLocatorByHref( link, domain.Href ).FirstOrDefault();
            if (locator == null)
                continue;

            // Only usable DefinitionArc instances with the domain-member arcrole that start at the
            // domain locator are followed; other arc types fail the pattern.
            var arcs = TaxonomyReader.Taxonomy.GetArcByStartLabel( link, locator.Label )
                .Where(
                    p => p.Arcrole == "http://xbrl.org/int/dim/arcrole/domain-member" &&
                         p is DefinitionArc {Usable: true}
                );

            foreach (var arc in arcs)
            {
                // The arc target is a label; targets that resolve to something other than a
                // Locator, or to nothing, are skipped.
                if (TaxonomyReader.Taxonomy.GetElementByLabelInsideLink(link, arc.To).FirstOrDefault() is not
                    Locator loc)
                    continue;

                var concept2 = TaxonomyReader.Taxonomy.GetElementByHref( loc.Href).FirstOrDefault() as IConcept;
                if (concept2 == null)
                    continue;

                var value = TaxonomyReader.Taxonomy.GetConceptLabelByHref( concept2.Href, "ru", "http://www.xbrl.org/2003/role/label" ).FirstOrDefault();
                var technicalLabel =
                    TaxonomyReader.Taxonomy.GetConceptTechnicalLabelByHref( concept2.Href, "ru", "http://www.cbr.ru/2018/role/TechnicalLabel" ).FirstOrDefault();

                // decimal.ToInt32 truncates toward zero, so an arc order of 2.7 becomes 2; the
                // name prefix form depends on isEnum2.
                itemsFromEnum.Add( new EnumItem( concept2.Qname.GetNameWithPrefix(isEnum2), value, technicalLabel, decimal.ToInt32( arc.Order ) ) );
                // Indexer assignment lets several members from one namespace overwrite the same
                // entry instead of throwing on a duplicate key.
                resultDic[Utility.FindOrAddPrefix( concept2.Qname.Namespace )] = concept2.Qname.Namespace;
            }
        }

        // The key is the domain's local name; if no link matched, the list and dictionary come
        // back empty.
        return (new KeyValuePair<string, IList<EnumItem>>(
                   concept.EnumDomain?.Name ?? concept.Enum2Domain?.Name,
                   itemsFromEnum
               )
               , resultDic);
    }

    /// <summary>
    /// Возвращает набор значений перечисления для заданного понятия и соответствующий словарь префиксов и пространств имен
    /// </summary>
    /// <param name="openNodeConcept">Понятие</param>
    /// <param name="filters">Список фильтров</param>
    /// <param name="roleName">Роль ссылки</param>
    /// <returns>Кортеж, состоящий из идентификатора набора элементов перечисления, коллекции элементов перечисления и имени измерения</returns>
    internal (KeyValuePair<string, IList<EnumItem>> enumItems, string dimensionName) GetAxisEnumItems(IConcept openNodeConcept, IEnumerable<Filter> filters, string roleName)
    {
        // Stays empty when no dimension-domain target is found.
        var dimensionName = string.Empty;
        var itemsFromEnum = new List<EnumItem>();
        var isEnumFound = false;
        // Roles starting with roleName are tried first; OrderBy is stable, so the rest keep the
        // dictionary's key order.
        foreach (var key in TaxonomyReader.Taxonomy.LinksByRole.Keys.OrderBy(p => p.StartsWith(roleName) ? 0 : 1))
        {
            foreach (var link in TaxonomyReader.Taxonomy.GetTaxonomyLinkByRole(key).Where(p => p.ExtendedLink is definitionLink))
            {
                foreach (var loc in TaxonomyReader.Taxonomy.GetLocatorByHref( link, openNodeConcept.Href ))
                {
                    var newLink = link;
                    // A hypercube-dimension arc pointing at this axis locator with a target role
                    // redirects the search into that role's link.
                    var firstHyperDimension = link.Children.Select( p => p as DefinitionArc ).FirstOrDefault( 
                        p => p != null &&
                             p.Arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension" && p.To == loc.Label &&
                             !string.IsNullOrEmpty( p.TargetRole ) );
                    if (firstHyperDimension != null)
                    {
                        // The second argument is FirstOrDefault's fallback, so the current link is
                        // kept when the target role has no definition link.
                        newLink = TaxonomyReader.Taxonomy.GetTaxonomyLinkByRole(firstHyperDimension.TargetRole)
                                .FirstOrDefault(p => p.ExtendedLink is definitionLink, link);
                    }
                    // Dimension-domain arcs from the axis are visited in ascending Order.
                    foreach (var arc in TaxonomyReader.Taxonomy.GetArcByStartLabel( newLink, loc.Label ).OrderBy( p => p.Order ).Where(
                                 p =>
                                     p.Arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain"
                             ))
                    {
                        foreach (var loc2 in TaxonomyReader.Taxonomy.GetElementByLabelInsideLink( newLink, arc.To ))
                        {
                            if (loc2 is not Locator newloc)
                                continue;

                            var elements = TaxonomyReader.Taxonomy.GetElementByHref(newloc.Href);

                            // Overwritten on every element visited, so the returned name is that
                            // of the last domain or member processed; null if that element is not
                            // a Concept.
                            dimensionName = (elements.FirstOrDefault() as Concept)?.Qname.ToString();

                            // The domain element itself is also offered as an item, carrying the
                            // dimension-domain arc's order.
                            itemsFromEnum.AddRange(GetEnumItemsFromElements( elements, arc.Order, filters, openNodeConcept ));

                            var arcList = TaxonomyReader.Taxonomy.GetArcByStartLabel( newLink, newloc.Label );
                            if (arcList != null)
                            {
                                foreach (var arc2 in arcList.Where(
                                             p =>
                                                 p.Arcrole == "http://xbrl.org/int/dim/arcrole/domain-member"
                                         ))
                                {
                                    // Members are resolved with GetElementByLabel, and each
                                    // inherits its domain-member arc's order.
                                    var elements2 = TaxonomyReader.Taxonomy.GetElementByLabel( newLink, arc2.To );

                                    dimensionName = (elements2.FirstOrDefault() as Concept)?.Qname.ToString();

                                    itemsFromEnum.AddRange(GetEnumItemsFromElements( elements2, arc2.Order, filters, openNodeConcept ));
                                }
                            }

                            // Set once any target locator resolves, even if every candidate was
                            // filtered out.
                            isEnumFound = true;
                        }
                    }

                    // All arcs of the current locator finish first; then this and the two outer
                    // checks stop the search entirely.
                    if (isEnumFound)
                        break;
                }

                if (isEnumFound)
                    break;
            }

            if (isEnumFound)
                break;
        }

        // Keyed by the axis concept's name, not by the domain.
        return (new KeyValuePair<string, IList<EnumItem>>(
                   openNodeConcept.Name,
                   itemsFromEnum
               ), dimensionName);
    }

    /// <summary>
    /// Lazy iterator: each Concept that passes the filters yields one item, and all items from one
    /// call share the given order.
    /// </summary>
    private IEnumerable<EnumItem> GetEnumItemsFromElements<T>( IEnumerable<T> elements, decimal order, IEnumerable<Filter> filters, IConcept openNodeConcept )
        where T : IElement
    {
        foreach (var element in elements)
        {
            if (element is not Concept concept || !CheckEnumItemByFilter(openNodeConcept.Qname, concept.Qname, filters))
                continue;
            // Labels use the same language and roles as GetFieldEnumItems; the name is always
            // built with GetNameWithPrefix(false).
            var value = TaxonomyReader.Taxonomy.GetConceptLabelByHref( concept.Href, "ru", "http://www.xbrl.org/2003/role/label" ).FirstOrDefault();
            var technicalLabel = TaxonomyReader.Taxonomy.GetConceptTechnicalLabelByHref(concept.Href, "ru", "http://www.cbr.ru/2018/role/TechnicalLabel").FirstOrDefault();
            yield return new EnumItem( concept.Qname.GetNameWithPrefix(false), value, technicalLabel, decimal.ToInt32( order ) );
        }
    }

    /// <summary>
    /// Проверка элемента перечисления по фильтру
    /// </summary>
    /// <param name="dimension">Измерение</param>
    /// <param name="enumItemQName">QName значения перечисления </param>
    /// <param name="filters">Список фильтров</param>
    /// <returns>Признак прохождения фильтра</returns>
    private bool CheckEnumItemByFilter(XmlQualifiedName dimension, XmlQualifiedName enumItemQName, IEnumerable<Filter> filters)
    {
        // The aspect pairs the axis with the candidate member so each filter can test it.
        var aspect = new AspectExplicitDimension( TaxonomyReader.Taxonomy, dimension, enumItemQName, false );
        var result = true;
        foreach (var filter in filters)
        {
            if (filter is ExplicitDimensionFilter f) {
                // An explicit dimension filter gets its own dimension substituted; the change
                // stays on the shared aspect for later filters in the loop.
                aspect.Dimension = f.Dimension.Qname;
            }

            // CheckAspect runs for every filter, even after result has become false.
            var resFilter = filter.CheckAspect( aspect );

            // Complement inverts a filter's outcome; results are ANDed, so an empty filter list
            // yields true.
            result = result && (filter.Complement ? !resFilter : resFilter);
        }

        return result;
    }
}
