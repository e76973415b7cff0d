namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// A node or breakdown with an open aspect node hanging under it.
/// </summary>
public interface IChildNodeOpenAspect
{
    string ChildNodeOpenAspectName { get; set; }
    AspectNode ChildOpenAspectNode { get; set; }
}
