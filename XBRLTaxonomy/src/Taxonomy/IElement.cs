namespace XBRLTaxonomy.Taxonomy;

/// <summary>
/// A tree node built from a deserialized XML object.
/// </summary>
public interface IElement : IParentChild
{
    object ElementObject { get; }
}
