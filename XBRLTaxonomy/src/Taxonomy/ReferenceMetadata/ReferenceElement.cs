using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.ReferenceMetadata;

/// <summary>
/// An arc of a reference link with additional attributes. It is indexed by FromRole and
/// From in ReferenceArcByRoles; FromRole is the "FromRole"/"SourceRole" attribute, or the role of
/// the enclosing link.
/// </summary>
public class ReferenceElement : Arc
{
    public ReferenceElement(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) : base(taxonomy, arc)
    {
        Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (arc.Attributes != null)
        {
            foreach (var a in arc.Attributes)
            {
                Attributes[a.Key] = a.Value;
            }
        }

        if (arc.AnyAttr != null)
        {
            foreach (var a in arc.AnyAttr)
            {
                Attributes.TryAdd(a.LocalName, a.Value);
            }
        }

        From ??= string.Empty;
        FromRole = GetAttribute("FromRole") ?? GetAttribute("SourceRole") ?? (parent as Link)?.Role ?? string.Empty;
    }

    public string FromRole { get; protected set; }

    /// <summary>
    /// All attributes of the arc by local name, case-insensitive.
    /// </summary>
    public Dictionary<string, string> Attributes { get; }

    protected string GetAttribute(string name) => Attributes.TryGetValue(name, out var value) ? value : null;

    protected static IEnumerable<string> SplitList(string value) =>
        (value ?? string.Empty).Split([' ', ',', ';', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
}
