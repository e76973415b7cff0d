using XBRLTaxonomy.Taxonomy.Filters;
using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Осевой структурный нод открытого аспекта
/// </summary>
public class AspectNode : OpenNode
{
    /// <summary>
    /// "concept", "entityIdentifier", "period" or "unit" for the simple aspects; for a dimension
    /// aspect the dimension QName as "namespace:local".
    /// </summary>
    public string AspectName { get; private set; }

    /// <summary>
    /// Filters reached through aspect-node-filter arcs; Complement is taken from the arc.
    /// </summary>
    public List<Filter> Filters { get; } = [];

    protected AspectNode (TaxonomyXBRL taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool forDataEntry)
        : base (taxonomy, dn, tableEnclosingLink, parent, order, forDataEntry)
    {
        AspectName = dn.AspectItemElementName switch
        {
            AspectItemChoiceType.conceptAspect => "concept",
            AspectItemChoiceType.entityIdentifierAspect => "entityIdentifier",
            AspectItemChoiceType.periodAspect => "period",
            AspectItemChoiceType.unitAspect => "unit",
            _ => (dn.AspectItem as dimensionAspectSpectype)?.Value?.ToString (),
        };

        foreach (var arc in taxonomy.GetArcByStartLabel (tableEnclosingLink, dn.label)
            .Where (a => a.Arcrole == TaxonomyXBRL.ARCROLE_ASPECT_NODE_FILTER).OrderBy (a => a.Order))
        {
            foreach (var filter in taxonomy.GetElementByLabel (tableEnclosingLink, arc.To).OfType<Filter> ())
            {
                filter.Complement = arc.ElementObject is aspectNodeFilterArc { complement: true };
                Filters.Add (filter);
            }
        }

        // The parent (a node or a breakdown) carries this node as its open aspect node. A breakdown
        // keeps it only there, so its Children list holds closed nodes alone.
        if (parent is IChildNodeOpenAspect owner)
        {
            owner.ChildOpenAspectNode = this;
            owner.ChildNodeOpenAspectName = AspectName;
        }
        if (parent is Breakdown breakdown)
        {
            breakdown.Children.Remove (this);
        }
    }

    public static AspectNode CreateNode (TaxonomyXBRL taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool forDataEntry)
    {
        return new AspectNode (taxonomy, dn, tableEnclosingLink, parent, order, forDataEntry);
    }
}
