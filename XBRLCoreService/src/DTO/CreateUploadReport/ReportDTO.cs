using XBRLCoreDomain.Period;

namespace XBRLCoreService.DTO.CreateUploadReport;

/// <summary>
/// Общие поля создания и загрузки отчета
/// </summary>
public abstract record ReportDTO
{
    public string PredefinedId { get; set; }

    public ContextPeriod ContextPeriod { get; set; }

    public Dictionary<string, string> Parameters { get; set; } = new();
}
