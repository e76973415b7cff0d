using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Закрытый структурный нод
/// </summary>
public class ClosedNode : Node
{
    private const string LabelRole = "http://www.xbrl.org/2008/role/label";
    private const string DocumentationRole = "http://www.xbrl.org/2008/role/documentation";
    private const string ElementLabelArcrole = "http://xbrl.org/arcrole/2008/element-label";
    private const string GenericLinkRole = "http://www.xbrl.org/2008/role/link";

    /// <summary>
    /// Признак итогового (rollup) нода, добавленного к правилу с дочерними нодами
    /// </summary>
    public bool Rollup { get; private set; }

    protected ClosedNode (IParentChild parent) : base (parent) { }

    protected ClosedNode (TaxonomyXBRL taxonomy, closedDefinitionNodetype dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
        : base (taxonomy, dn, tableEnclosingLink, parent, order)
    {
    }

    /// <summary>
    /// Rule nodes and relationship nodes are the closed kinds; any other kind throws.
    /// </summary>
    internal static Node CreateNode (TaxonomyXBRL taxonomy, closedDefinitionNodetype dn,
        Link tableEnclosingLink, IParentChild parent, decimal order)
    {
        return dn switch
        {
            RuleNodeType rn => SMRuleNode.CreateNode (taxonomy, rn, tableEnclosingLink, parent, order),
            RelationshipNodeType rel => RelationshipNode.CreateNode (taxonomy, rel, tableEnclosingLink, parent, order),
            _ => throw new ArgumentException ($"Создание структурного нода для типа \"{dn.GetType ()}\"не предусмотрено"),
        };
    }

    /// <summary>
    /// Adds a child rollup node at the given order: decimal.MinValue puts it first, MaxValue last.
    /// </summary>
    protected void CreateRollupNode (decimal order)
    {
        _ = new ClosedNode (this) { Rollup = true, Order = order };
    }

    /// <summary>
    /// Generic labels of the node, reached through element-label arcs from the node itself in its
    /// link and from locators to it in generic links. Russian standard labels come without a role;
    /// labels of other roles keep theirs; documentation goes to Documentations.
    /// </summary>
    protected override void FillLabels (TaxonomyXBRL taxonomy, DefinitionNodeType dn, Link tableEnclosingLink)
    {
        List<(Link, string)> starts = [(tableEnclosingLink, dn.label)];
        var resource = taxonomy.GetElementByLabelInsideLink (tableEnclosingLink, dn.label)
            .OfType<Resource> ().FirstOrDefault (r => r.ElementObject == dn);
        if (!string.IsNullOrEmpty (resource?.Id))
        {
            foreach (var link in taxonomy.GetTaxonomyLinkByRole (GenericLinkRole))
            {
                starts.AddRange (taxonomy.GetLocatorByHref (link, resource.Href).Select (l => (link, l.Label)));
            }
        }

        foreach (var (link, from) in starts)
        {
            foreach (var arc in taxonomy.GetArcByStartLabel (link, from)
                .Where (a => a.Arcrole == ElementLabelArcrole).OrderBy (a => a.Order))
            {
                foreach (var label in taxonomy.GetElementByLabel (link, arc.To).OfType<Taxonomy.Label> ())
                {
                    if (label.Role == DocumentationRole)
                        Documentations.Add (label.Text);
                    else if (label.Role == LabelRole)
                    {
                        if (label.Lang == "ru")
                            Labels.Add (new Label (label.Text));
                    }
                    else
                        Labels.Add (new Label (label.Text, label.Role));
                }
            }
        }
    }
}
