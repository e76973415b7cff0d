/*
 * Converts a taxonomy external-reference column into a ColumnDTO carrying its name and label.
 */
using XBRLCoreDomain.ExternalReference;

namespace XBRLCoreService.Mappers;

public static class ColumnMapper
{
    public static ColumnDTO MapToColumnDTO(
        XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference.Column column)
    {
        return new ColumnDTO(column.Name, column.Label);
    }
}
