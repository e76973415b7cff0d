namespace XBRLCoreService.DTO;

/// <summary>
/// Отчет и отчеты, данные которых сводятся в него (консолидация, свод)
/// </summary>
public record ConsolidatedDTO
{
    public string ReportId { get; set; }

    public IEnumerable<string> ImportedReportsIds { get; set; }

    public bool CheckBelonging { get; set; }
}
