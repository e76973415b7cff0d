/*
 * Request for ReportService.CreateAsync; a non-null Units replaces the new report's units.
 */
namespace XBRLCoreService.DTO.CreateUploadReport;

/// <summary>
/// Создание отчета
/// </summary>
public record CreateReportDTO : ReportDTO
{
    public string Identifier { get; set; }

    public string EntryPoint { get; set; }

    public Dictionary<string, string> Units { get; set; } = new();
}
