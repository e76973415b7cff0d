/*
 * Returns the first "reportId" value found in the query string, then in the route values, then in
 * the form fields. Only the first value of a repeated key is kept, a key that is present but empty
 * still stops the search, and null is returned when no source has the key.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace XBRLCore.Middleware.Helpers;

public static class ReportIdHelper
{
    public static string? TryGetReportId(HttpContext context)
    {
        var request = context.Request;

        // query
        if (request.Query.TryGetValue("reportId", out var qValues))
            return qValues.FirstOrDefault();

        // route values
        if (request.RouteValues.TryGetValue("reportId", out var rValue))
            return rValue?.ToString();

        // form
        if (request.HasFormContentType &&
            request.Form.TryGetValue("reportId", out var formValues))
        {
            // The form is read only after the content-type check, since reading Form requires a
            // form content type.
            return formValues.FirstOrDefault();
        }

        return null;
    }
}
