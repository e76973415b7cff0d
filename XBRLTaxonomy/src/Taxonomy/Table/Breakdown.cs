using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Разбивка (breakdown) таблицы по оси
/// </summary>
public class Breakdown : IParentChild, IChildNodeOpenAspect
{
    public IParentChild Parent { get; set; }
    public void AddChild (IParentChild newChild)
    {
        Children.Add (newChild);
        newChild.Parent = this;
    }
    public void RemoveChild (IParentChild newChild)
    {
        Children.Remove (newChild);
        newChild.Parent = null;
    }
    public List<IParentChild> Children { get; } = [];

    public Axis Axis { get; }
    public decimal Order { get; }

    #region Реализация IChildNodeOpenAspect
    public string? ChildNodeOpenAspectName { get; set; }
    public AspectNode? ChildOpenAspectNode { get; set; }
    #endregion

    /// <summary>
    /// Builds the root definition nodes reached through breakdown-tree arcs in the table's link,
    /// in arc order.
    /// </summary>
    public Breakdown (TaxonomyXBRL taxonomy, breakdowntype breakdown, ILabeledElement element, Link tableEnclosingLink,
        axistype axis, decimal order, IParentChild parent)
    {
        Axis = (Axis)axis;
        Order = order;
        parent?.AddChild (this);

        foreach (var arc in taxonomy.GetArcByStartLabel (tableEnclosingLink, breakdown.label)
            .Where (a => a.Arcrole == TaxonomyXBRL.ARCROLE_BREAKDOWN_TREE).OrderBy (a => a.Order))
        {
            var dn = taxonomy.GetElementByLabelInsideLink (tableEnclosingLink, arc.To)
                .FirstOrDefault ()?.ElementObject as DefinitionNodeType;
            if (dn != null)
                Node.CreateNode (taxonomy, dn, tableEnclosingLink, this, arc.Order);
        }

        // An aspect node lifted here by a merging rule node stays among the children (the table
        // joins breakdowns by it) and is also this breakdown's open aspect node.
        if (ChildOpenAspectNode == null && Children.OfType<AspectNode> ().FirstOrDefault () is { } an)
        {
            ChildOpenAspectNode = an;
            ChildNodeOpenAspectName = an.AspectName;
        }
    }

    /// <summary>
    /// Pads every branch shorter than the deepest one with empty open nodes, so all leaves end on
    /// the same level.
    /// </summary>
    public void HeightBalanceing ()
    {
        var height = GetHeight (this, []);
        Pad (this, 0, height, []);
    }

    private static int GetHeight (IParentChild node, HashSet<IParentChild> seen)
    {
        if (!seen.Add (node) || node.Children.Count == 0)
            return 0;
        return 1 + node.Children.Max (c => GetHeight (c, seen));
    }

    private static void Pad (IParentChild node, int depth, int height, HashSet<IParentChild> seen)
    {
        // A node attached under several leaves is padded once.
        if (!seen.Add (node))
            return;
        if (node.Children.Count == 0)
        {
            for (var n = node; depth < height; depth++)
                n = OpenNode.CreateEmptyNode (n);
            return;
        }
        foreach (var child in node.Children.ToList ())
            Pad (child, depth + 1, height, seen);
    }
}
