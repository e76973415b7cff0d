/*
 * Wraps an XLink arc and copies its arcrole, from and to labels and order when it is built, so
 * later code reads them without touching the XML object.
 */
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;

namespace XBRLTaxonomy.Taxonomy;

public class Arc : GenericElement
{
    public Arc(TaxonomyXBRL taxonomy, arcType arc) : base(taxonomy, arc)
    {
        Arcrole = arc.arcrole;
        From = arc.from;
        To = arc.to;
        Order = arc.order;
    }
    public string Arcrole { get; private set; }
    public string From { get; protected set; }
    public string To { get; private set; }
    public decimal Order { get; private set; }
}
