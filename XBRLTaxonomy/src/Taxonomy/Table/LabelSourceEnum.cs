namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Where a label came from; same numeric order as labelSourcetype, which it is cast to.
/// </summary>
public enum LabelSourceEnum
{
    processor,
}
