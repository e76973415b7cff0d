namespace XBRLTaxonomy.Taxonomy;

/// <summary>
/// A locator or resource that arcs reach through its xlink:label.
/// </summary>
public interface ILabeledElement : IHrefElement
{
    string Label { get; }
}
