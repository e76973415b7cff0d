namespace XBRLTaxonomy.Taxonomy;

/// <summary>
/// A node of the taxonomy tree.
/// </summary>
public interface IParentChild
{
    IParentChild Parent { get; set; }
    List<IParentChild> Children { get; }
    void AddChild(IParentChild newChild);
    void RemoveChild(IParentChild newChild);
}
