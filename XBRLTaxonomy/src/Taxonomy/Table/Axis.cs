namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Table axis; same numeric order as axistype, which is cast to it. The upper-case names are aliases.
/// </summary>
public enum Axis
{
    x,
    y,
    z,
    X = x,
    Y = y,
    Z = z,
}
