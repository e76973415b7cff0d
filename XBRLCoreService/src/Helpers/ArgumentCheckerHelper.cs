/*
 * Checks request dates against the exact pattern yyyy-MM-dd in the invariant culture and turns
 * failures into a 422 response that names the bad fields; null means the input passed. One shared
 * instance serves all callers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using XBRLCoreService.DTO.CreateUploadReport;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Проверка дат запроса (формат ГГГГ-ММ-ДД): ответ 422 при ошибке, иначе null
/// </summary>
public sealed class ArgumentCheckerHelper
{
    public static ArgumentCheckerHelper Instance { get; } = new();

    private ArgumentCheckerHelper() { }

    /// <summary>
    /// Проверяет заполненные даты периода отчета.
    /// </summary>
    public IActionResult? CheckInvalidDateFields(ReportDTO reportDTO)
    {
        var period = reportDTO?.ContextPeriod;
        if (period == null)
            return null;
        // Empty or missing dates are skipped, so only filled values are checked; e.g. a
        // DurationEnd of "abc" puts "ContextPeriod.DurationEnd" into the message.
        var invalid = new[] { (nameof(period.Instant), period.Instant), (nameof(period.DurationStart), period.DurationStart), (nameof(period.DurationEnd), period.DurationEnd) }
            .Where(x => !string.IsNullOrEmpty(x.Item2) && !IsDate(x.Item2))
            .Select(x => "ContextPeriod." + x.Item1)
            .ToList();
        return invalid.Count == 0 ? null : Error(invalid);
    }

    /// <summary>
    /// Проверяет дату отчетного периода.
    /// </summary>
    public IActionResult? CheckInvalidReportData(string reportDate) =>
        IsDate(reportDate) ? null : Error([reportDate]);

    /// <summary>
    /// TryParseExact also rejects days that do not exist, so day 30 of February fails just as plain
    /// text does.
    /// </summary>
    private static bool IsDate(string value) =>
        DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    private static IActionResult Error(IEnumerable<string> fields) =>
        new UnprocessableEntityObjectResult(new { Message = $"Значение не соответствует формату ГГГГ-ММ-ДД для параметров: {string.Join(", ", fields)}" });
}
