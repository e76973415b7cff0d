using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference;

/// <summary>
/// A concept's reference to an external list (the ExtList link); From is the concept name. The known
/// attributes give ExtList, Key, IsEditable and Source; every other non-XLink attribute is a column
/// (attribute name, value as its label).
/// </summary>
public class ExternalReference : ReferenceElement
{
    private static readonly HashSet<string> KnownAttributes = new(StringComparer.OrdinalIgnoreCase)
    {
        "type", "arcrole", "from", "to", "title", "show", "actuate", "order", "use", "priority", "id",
        "ExtList", "Key", "IsEditable", "Source", "FromRole", "SourceRole",
    };

    public ExternalReference(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) : base(taxonomy, arc, parent)
    {
        ExtList = GetAttribute("ExtList") ?? To;
        Key = GetAttribute("Key");
        IsEditable = bool.TryParse(GetAttribute("IsEditable"), out var editable) && editable;
        Source = GetAttribute("Source");
        Columns = Attributes.Where(a => !KnownAttributes.Contains(a.Key)).Select(a => new Column(a.Key, a.Value)).ToList();
    }

    public string ExtList { get; }

    public string Key { get; }

    public bool IsEditable { get; }

    public string Source { get; }

    public IEnumerable<Column> Columns { get; }
}
