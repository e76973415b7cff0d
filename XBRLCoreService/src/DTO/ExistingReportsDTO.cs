namespace XBRLCoreService.DTO;

/// <summary>
/// Существующие отчеты, отчеты с ошибками и отсутствующие (нейтральные)
/// </summary>
public record ExistingReportsDTO(IEnumerable<string> Existing, IEnumerable<string> Errors, IEnumerable<string> Neutral);
