using Microsoft.AspNetCore.Http;

namespace XBRLCoreService.DTO;

/// <summary>
/// Импорт файла XBRL в отчет
/// </summary>
public record ImportFileDto
{
    public string ReportId { get; set; }

    public bool Rewrite { get; set; }

    public bool CheckBelonging { get; set; }

    public bool ReplacePeriods { get; set; } = true;

    public IFormFile ImportedReport { get; set; }
}
