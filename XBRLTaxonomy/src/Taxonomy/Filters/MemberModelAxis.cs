namespace XBRLTaxonomy.Taxonomy.Filters;

/// <summary>
/// df:member axis; same numeric order as membermodelAxis, which is cast to it.
/// </summary>
public enum MemberModelAxis
{
    childorself,
    child,
    descendantorself,
    descendant,
}
