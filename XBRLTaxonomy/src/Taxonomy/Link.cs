/*
 * Wraps an extended link, keeping the raw link object and its role, whose last segment
 * GenericElementCreator uses to pick a reference factory.
 */
using XBRLTaxonomy.XML.xbrl_org_2008_generic;

namespace XBRLTaxonomy.Taxonomy;

public class Link : GenericElement
{
    public Link(TaxonomyXBRL taxonomy, extendedType plink) : base(taxonomy, plink)
    {
        Role = plink.role;
        ExtendedLink = plink;
    }
    public string Role { get; private set; }
    public extendedType ExtendedLink { get; private set; }
}
