/*
 * Builds a concept from a schema top-level element. It reads annotation flags, copies the
 * element's attributes, collects facet restrictions from an inline complex or simple type, and
 * then merges in defaults registered for the concept's data type. The constructor attaches the
 * concept to its parent last. The lazily computed FileName, Href and TypedDomainRef walk up that
 * parent chain to the enclosing TaxonomyFile and cache what they find.
 */
using System.Xml;
using XBRLTaxonomy.Taxonomy.Restrictions;
using XBRLTaxonomy.Utilities;
using XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema;

namespace XBRLTaxonomy.Taxonomy;

public class Concept : GenericElement, IConcept, IHrefElement
{
    public List<ConceptRestriction> Restrictions { get; } = new List<ConceptRestriction>();
    public Dictionary<string, string> SimpleRestrictions { get; } = new Dictionary<string, string>();

    const string extList = "ExtList";
    public Concept(string targetNamespace, topLevelElement e, TaxonomyXBRL tip, IParentChild parent) : base(tip, e)
    {
        if (e.annotation != null)
        {
            // The flags are set from documentation entries whose text is exactly AutoCalc or
            // Blocked. The extension list name comes from the first entry that starts with
            // ExtList, ignoring case.
            HasCalculated = e.annotation.Items.Any(x => ((documentation)x).Any[0].Value == "AutoCalc");
            IsBlocked = e.annotation.Items.Any(x => ((documentation)x).Any[0].Value == "Blocked");
            ExtensionListName = ((documentation)e.annotation.Items.FirstOrDefault(x => ((documentation)x).Any[0].Value.StartsWith(extList, StringComparison.OrdinalIgnoreCase)))?.Any[0].Value;
        }

        TargetNamespace = targetNamespace;
        Qname = new XmlQualifiedName(e.name, targetNamespace);
        TopLevelElement = e;
        Id = e.id;
        Name = e.name;
        Abstract = e.@abstract;
        Type = e.type;
        PeriodType = e.periodType;
        typedDomainRefFromXsd = e.typedDomainRef;
        EnumDomain = e.enumDomain;
        EnumLinkrole = e.enumLinkrole;
        Enum2Domain = e.enum2Domain;
        Enum2Linkrole = e.enum2Linkrole;

        // The pattern matches only a complex type whose first choice is simpleContent holding a
        // restriction. Its facets fill SimpleRestrictions, and its base becomes Type when the
        // element declares none.
        if (e.Item is localComplexType ct
            && ct.Items != null && ct.ItemsElementName != null
            && ct.Items.Length > 0 && ct.ItemsElementName.Length > 0
            && ct.ItemsElementName[0] == ItemsChoiceType2.simpleContent
            && ct.Items[0] is simpleContent sc
            && sc.Item is restrictionType restr)
        {
            if (restr.Items != null)
            {
                RestrictionProvider.Populate(SimpleRestrictions, restr);
            }
            if (Type == null)
            {
                Type = restr.@base;
            }
        }
        else
            SaveTypeAndRestriction(e);

        // Data-type defaults are added with TryAdd after the element's own facets, so a facet read
        // from the schema keeps priority over a default with the same key.
        if (Type != null && RestrictionProvider.dataTypesRestriction.TryGetValue(Type.Name, out var typeRestrictions))
        {
            foreach (var item in typeRestrictions)
            {
                SimpleRestrictions.TryAdd(item.Key, item.Value);
            }
        }

        parent?.AddChild(this);
    }

    /// <summary>
    /// Handles an anonymous simpleType restriction: its facets go into SimpleRestrictions, and its
    /// base becomes Type when no type attribute was given. Any other inline content is ignored.
    /// </summary>
    private void SaveTypeAndRestriction(topLevelElement e)
    {
        if (e.Item != null)
        {
            if (e.Item is localSimpleType lst)
            {
                if (lst.Item is restriction r)
                {
                    RestrictionProvider.Populate(SimpleRestrictions, r);
                    if (Type == null)
                    {
                        Type = r.@base;
                    }

                }
            }
        }
    }



    bool isBlocked;
    public bool IsBlocked { get => isBlocked; set => isBlocked = value; }

    string extensionListName;
    public string ExtensionListName
    {
        get => extensionListName;
        // Cuts the first seven characters (the length of ExtList) and then any leading
        // underscores, so ExtList_Main is stored as Main; null stays null.
        set => extensionListName = value?[extList.Length..].TrimStart('_');
    }

    bool hasCalculated;

    public bool HasCalculated
    {
        get => hasCalculated;
        set => hasCalculated = value;
    }


    public XmlQualifiedName Qname { get; set; }

    public string Id { get; set; }

    public string Name { get; set; }

    public bool Abstract { get; set; }

    public XmlQualifiedName Type { get; set; }

    public XbrlPeriodTypeEnum PeriodType { get; set; }

    public topLevelElement TopLevelElement { get; private set; }

    public string TargetNamespace { get; private set; }

    string fileName;
    public string FileName
    {
        get
        {
            if (fileName == null)
            {
                fileName = this.GetParentOfType<TaxonomyFile>().FullName;
            }
            return fileName;
        }
    }

    string href;
    public string Href
    {
        get
        {
            if (href == null)
            {
                // Joins the file path, #, and the element id, then turns forward slashes into the
                // platform separator; dir/a.xsd with id c1 becomes dir/a.xsd#c1 with converted
                // slashes.
                href = this.GetParentOfType<TaxonomyFile>().FullName + "#" + Id;
                href = href.Replace('/', Path.DirectorySeparatorChar);
            }
            return href;
        }
    }
    private readonly string typedDomainRefFromXsd;
    private string typedDomainRef;
    public string TypedDomainRef
    {
        get
        {
            // Resolved only once, and only when the schema gave a non-empty typedDomainRef;
            // otherwise null is returned.
            if (typedDomainRefFromXsd != null && !typedDomainRefFromXsd.Equals(string.Empty) && typedDomainRef == null)
            {
                var ss = typedDomainRefFromXsd.Split('#');
                var tf = this.GetParentOfType<TaxonomyFile>();
                // A reference like #dom has no file part and points into this concept's own file.
                // One with a file part is resolved relative to that file's directory after http
                // addresses are mapped to local paths.
                if (ss[0] == string.Empty || ss[0] == null)
                {
                    typedDomainRef = (tf.FullName + "#" + ss[1]).Replace('/', Path.DirectorySeparatorChar);
                }
                else
                {
                    // CurrentDirectory is shared reader state, so the old value is saved and
                    // restored in finally even if resolution throws.
                    var curDir = Taxonomy.TaxonomyReader.CurrentDirectory;
                    try
                    {
                        Taxonomy.TaxonomyReader.CurrentDirectory = tf.DirectoryName;
                        typedDomainRef = Taxonomy.TaxonomyReader.GetFullPath(Taxonomy.TaxonomyReader.AddressChanger.ChangeHttpAddressesToLocal(ss[0])) + "#" + ss[1];
                        typedDomainRef = typedDomainRef.Replace('/', Path.DirectorySeparatorChar);
                    }
                    finally
                    {
                        Taxonomy.TaxonomyReader.CurrentDirectory = curDir;
                    }
                }
            }
            return typedDomainRef;
        }
    }
    public XmlQualifiedName EnumDomain { get; set; }
    public string EnumLinkrole { get; set; }
    public XmlQualifiedName Enum2Domain { get; set; }
    public string Enum2Linkrole { get; set; }

    public override string ToString()
    {
        return Name;
    }
}
