/*
 * Copies an uploaded import request into an ImportDto, with the uploaded report turned into a
 * readable stream.
 */
using XBRLCoreService.DTO;

namespace XBRLCoreService.Mappers
{
    internal static class ImportDtoMapper
    {
        internal static ImportDto MapToImportDto(ImportFileDto importFileDto)
        {
            return new ImportDto
            {
                CheckBelonging = importFileDto.CheckBelonging,
                ImportedReport = importFileDto.ImportedReport.OpenReadStream(),
                ReplacePeriods = importFileDto.ReplacePeriods,
                ReportId = importFileDto.ReportId,
                Rewrite = importFileDto.Rewrite,
            };
        }
    }
}
