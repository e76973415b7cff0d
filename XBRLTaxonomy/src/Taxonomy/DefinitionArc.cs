/*
 * Extends Arc with the definition-arc attributes targetRole, closed and usable.
 */
using XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy;

public class DefinitionArc : Arc
{
    public DefinitionArc(TaxonomyXBRL taxonomy, definitionArc arc) : base(taxonomy, arc)
    {
        TargetRole = arc.targetRole;
        Closed = arc.closed;
        Usable = arc.usable;
        // TaxisName holds the same to label as the inherited To property.
        TaxisName = arc.to;
    }

    public string TargetRole { get; private set; }
    public bool Closed { get; private set; }
    public bool Usable { get; private set; }
    public string TaxisName { get; private set; }
    public ExternalReference ExternalReference { get; private set; }
}
