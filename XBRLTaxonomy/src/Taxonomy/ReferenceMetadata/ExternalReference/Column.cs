/*
 * Holds one external-list column's name and label, both set by the constructor and read-only
 * afterwards.
 */
namespace XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference;

/// <summary>
/// Столбец внешнего справочника
/// </summary>
public class Column
{
    public Column(string name, string label)
    {
        Name = name;
        Label = label;
    }

    public string Name { get; }

    public string Label { get; }
}
