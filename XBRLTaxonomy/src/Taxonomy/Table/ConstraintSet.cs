using XBRLTaxonomy.XML.xbrl_org_2014_table_model;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// A set of constraints (aspect rules) of a structure node; Tag is the ruleSet tag, null for the
/// node's own unnamed set.
/// </summary>
public class ConstraintSet
{
    public ConstraintSet(string tag)
    {
        Tag = tag;
    }

    public string Tag { get; }

    public List<Aspect.Aspect> Aspects { get; } = [];

    /// <summary>
    /// One table model constraint per aspect: the aspect name, its value nodes and the set's tag.
    /// </summary>
    public IEnumerable<constrainttype> Constraints =>
        Aspects.Select(a => new constrainttype { aspect = a.Name, value = new valuetype { Any = a.Value }, tag = Tag });
}
