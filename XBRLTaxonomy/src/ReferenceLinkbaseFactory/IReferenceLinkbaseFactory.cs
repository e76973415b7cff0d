using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.ReferenceLinkbaseFactory;

/// <summary>
/// Creates the taxonomy element for an arc of a reference link; the factory is chosen by the last segment
/// of the link role. The element is not attached to the parent here; callers do that.
/// </summary>
public interface IReferenceLinkbaseFactory
{
    Arc Create(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent);
}
