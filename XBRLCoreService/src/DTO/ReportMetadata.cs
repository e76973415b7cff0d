namespace XBRLCoreService.DTO;

/// <summary>
/// Результат загрузки отчета: идентификатор и предупреждения загрузки
/// </summary>
public record ReportMetadata(string Id, IEnumerable<string> Warnings);
