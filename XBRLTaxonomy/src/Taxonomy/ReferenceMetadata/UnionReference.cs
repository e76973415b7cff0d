using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.ReferenceMetadata;

/// <summary>
/// A rule for merging sections (the MergedForms link): the source section (FromRole) refers to
/// the register section. Values come from the arc attributes of the same names; lists are separated
/// by spaces, commas or semicolons.
/// </summary>
public class UnionReference : ReferenceElement
{
    public UnionReference(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) : base(taxonomy, arc, parent)
    {
        ReestrRoleName = GetAttribute("ReestrRole") ?? GetAttribute("ReestrRoleName");
        LinkReestrDimension = GetAttribute("LinkReestrDimension");
        LinkSourceDimension = GetAttribute("LinkSourceDimension");
        LinkSourceConcepts = SplitList(GetAttribute("LinkSourceConcepts")).ToList();
        // Without a Concepts attribute the arc's "to" names the register concept.
        Concepts = SplitList(GetAttribute("Concepts") ?? To).ToList();
    }

    public string ReestrRoleName { get; }

    public string LinkReestrDimension { get; }

    public string LinkSourceDimension { get; }

    public IEnumerable<string> LinkSourceConcepts { get; }

    public IEnumerable<string> Concepts { get; }
}
