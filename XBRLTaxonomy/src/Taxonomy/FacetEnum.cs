namespace XBRLTaxonomy.Taxonomy;

/// <summary>
/// Facet names as SimpleRestrictions keys (capitalised XML Schema facet names).
/// </summary>
public enum FacetEnum
{
    MinInclusive,
    FractionDigits,
}
