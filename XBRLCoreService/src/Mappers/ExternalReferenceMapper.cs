/*
 * Builds an ExternalReferenceDTO from a taxonomy external reference. Its fields are copied as they
 * are, and its columns are projected lazily through ColumnMapper.
 */
using XBRLCoreDomain.ExternalReference;

namespace XBRLCoreService.Mappers;

public static class ExternalReferenceMapper
{
    public static ExternalReferenceDTO MapToExternalReferenceDTO(
        XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference.ExternalReference externalReference)
    {
        return new ExternalReferenceDTO(
            externalReference.ExtList,
            externalReference.Key,
            externalReference.IsEditable,
            externalReference.Source,
            externalReference.Columns.Select(ColumnMapper.MapToColumnDTO));
    }
}
