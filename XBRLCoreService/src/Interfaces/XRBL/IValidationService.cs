/*
 * Declares three asynchronous ways to validate a report, from an uploaded form file, a string or a
 * report id, each returning a ValidationResult.
 */
using Microsoft.AspNetCore.Http;
using XBRLConverter.Assertion.EvaluationResults;

namespace XBRLCoreService.Interfaces.XRBL;

public interface IValidationService
{
    public Task<ValidationResult> ValidateAsync(IFormFile report, bool hideVariable, bool showNotifications, bool showLabels);
    public Task<ValidationResult> ValidateAsync(string report, bool hideVariable, bool showNotifications, bool showLabels);
    /// <summary>
    /// Takes the same three flags as both ValidateAsync overloads.
    /// </summary>
    public Task<ValidationResult> ValidateByIdAsync(string reportId, bool hideVariable, bool showNotifications, bool showLabels);
}
