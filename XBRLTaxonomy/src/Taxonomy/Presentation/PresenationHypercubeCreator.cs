using System.Xml;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Presentation;

/// <summary>
/// Hypercubes of the presentation roles: for every role that has a presentation link, one set per
/// hypercube of the definition links of the same role, holding the hypercube and its dimension
/// QNames.
/// </summary>
public static class PresenationHypercubeCreator
{
    private const string HypercubeDimensionArcrole = "http://xbrl.org/int/dim/arcrole/hypercube-dimension";

    public static Dictionary<string, List<HashSet<XmlQualifiedName>>> Create(TaxonomyXBRL taxonomy)
    {
        var result = new Dictionary<string, List<HashSet<XmlQualifiedName>>>();
        foreach (var role in taxonomy.Links.Where(l => l.ExtendedLink is presentationLink).Select(l => l.Role).Distinct())
        {
            var cubes = new List<HashSet<XmlQualifiedName>>();
            foreach (var link in taxonomy.GetTaxonomyLinkByRole(role).Where(l => l.ExtendedLink is definitionLink))
            {
                foreach (var group in link.Children.OfType<DefinitionArc>().Where(a => a.Arcrole == HypercubeDimensionArcrole).GroupBy(a => a.From))
                {
                    var set = Resolve(taxonomy, link, group.Key).ToHashSet();
                    set.UnionWith(group.SelectMany(a => Resolve(taxonomy, link, a.To)));
                    cubes.Add(set);
                }
            }

            result[role] = cubes;
        }

        return result;
    }

    private static IEnumerable<XmlQualifiedName> Resolve(TaxonomyXBRL taxonomy, Link link, string label) =>
        taxonomy.GetElementByLabel(link, label).OfType<IConcept>().Select(c => c.Qname);
}
