namespace XBRLTaxonomy.Taxonomy;

/// <summary>
/// An element addressed by "file#id".
/// </summary>
public interface IHrefElement : IElement
{
    string Href { get; }
}
