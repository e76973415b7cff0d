namespace XBRLCoreService.DTO.CreateUploadReport;

/// <summary>
/// Загрузка отчета из XBRL
/// </summary>
public record UploadReportDTO : ReportDTO
{
    public bool CheckMembership { get; set; }
}
