/*
 * Wraps a single table: the constructor registers the set as a child of its parent first, then
 * builds the Table, which is kept in Tables rather than Children and so is not reached by walking
 * Children.
 */
using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Набор таблиц
/// </summary>
public class TableSet : IParentChild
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
    public List<Table> Tables { get; } = [];
    public List<IParentChild> Children { get; } = [];
    public TableSet (TaxonomyXBRL taxonomy, tabletype tableItem, Link tableEnclosingLink, IParentChild parent)
    {
        parent.AddChild (this);
        Tables.Add (new Table (taxonomy, tableItem, tableEnclosingLink));
    }
}
