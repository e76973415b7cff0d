/*
 * Wraps a linkbase presentation arc, keeping its preferredLabel value on top of what the Arc base
 * captures.
 */
using XBRLTaxonomy.Taxonomy.Restrictions;

namespace XBRLTaxonomy.Taxonomy
{
    public class PresentationArc : Arc
    {
        public PresentationArc(TaxonomyXBRL taxonomy, XML.www_xbrl_org_2003_linkbase.presentationArc arc) : base(taxonomy, arc)
        {
            PreferedLabel = arc.preferredLabel;
        }
        public string PreferedLabel { get; private set; }
    }
}
