/*
 * Declares what a loaded XBRL taxonomy exposes: its entry point, links grouped by role, concepts,
 * parameters, dimensions and expressions. It also declares lookups of concepts, labels, locators
 * and elements by name, qname, href or label. Label lookups default to Russian and the standard
 * label roles, while documentation lookups default to English.
 */
using System.Xml;
using XBRLTaxonomy.Taxonomy.Dimension;
using XBRLTaxonomy.Taxonomy.Filters;
using XBRLTaxonomy.XML.www_w3_org_1999_xlink;

namespace XBRLTaxonomy.Taxonomy;

public interface ITaxonomyXBRL
{
    public string PathToEntryPoint { get; set; }
    public string Version { get; set; }

    public XmlNode EmptyInstanceDocument { get; }

    public List<Link> Links { get; }
    public Dictionary<string, List<Link>> LinksByRole { get; }
    public Dictionary<string, SchemaRoleType> SchemaRoleTypes { get; }
    public XmlNamespaceManager NamsepaceManager { get; }

    public List<Parameter> Parameters { get; }

    public void LoadEP();

    public List<Concept> Concepts { get; }
    public List<string> LinkbaseRefs { get; }
    public Predicate<string> LinkbaseFilter { get; set; }

    public IEnumerable<(T, (IElement, Link))> FindElementsOfType<T>(List<Link> list);
    public List<Arc> GetArcByStartLabel(Link genlink, string label);
    public IConcept GetConceptByQname(XmlQualifiedName qname);
    public IConcept GetConceptByName(string name);
    public string GetConceptLabelByConceptName(string conceptName);
    /// <summary>
    /// The default role here is the 2003 label role, while GetElementLabelByHref and GetLabelByHref
    /// default to the 2008 one.
    /// </summary>
    public List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label");
    public List<IHrefElement> GetElementByHref(string href);
    public string GetElementsHref();
    public List<IElement> GetElementByLabel(Link link, string label);
    public List<ILabeledElement> GetElementByLabelInsideLink(Link genlink, string label);
    public List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label");
    public List<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label", string linkrole = "http://www.xbrl.org/2008/role/link",
        string arcrole = "http://xbrl.org/arcrole/2008/element-label");
    /// <summary>
    /// Default implementation that forwards to GetLabelByHref with the documentation role, English
    /// and the generic link role, so implementers receive it without writing it.
    /// </summary>
    public List<string> GetDocumentationHref(string href, string lang = "en", string role = "http://www.xbrl.org/2008/role/documentation")
        => GetLabelByHref(href, lang, role, linkrole: "http://www.xbrl.org/2008/role/link");
    public List<Locator> GetLocatorByHref(Link link, string href);
    public List<Link> GetTaxonomyLinkByRole(string roleUri);
    public TaxonomyDimensions Dimensions { get; }
    public Dictionary<string, List<HashSet<XmlQualifiedName>>> PresenationHypercubesByRole { get; }
    public Dictionary<string, string> Expressions { get; }
    public HashSet<string> GlobalParamNames { get; }
    public string GetPreferredLabelRoleForConcept(string role, string conceptHref);
}
