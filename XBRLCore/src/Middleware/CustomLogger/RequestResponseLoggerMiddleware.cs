/*
 * Requires a shared token on every request except the root path, and logs an information entry for
 * each authorised non-root request before passing it on. The "AuthorizationToken" header is
 * compared in constant time with the environment variable of the same name. A mismatch ends the
 * request with a 401 JSON body, and the rest of the pipeline does not run. The logged entry is a
 * "^ "-separated string: method, path and query, the body unless the path is excluded, and report
 * metadata for endpoints carrying LogReportMetadataAttribute. The body is buffered and rewound so
 * that later components can still read it.
 */
using Microsoft.AspNetCore.Authentication;
using System.Web;
using System.Threading.Tasks;
using XBRLCore.Infrastructure;
using XBRLCore.Middleware.Helpers;
using XBRLCoreDomain.Report;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;
namespace XBRLCore.Middleware.CustomLogger;

public class RequestResponseLoggerMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<RequestResponseLoggerMiddleware> logger;

    public RequestResponseLoggerMiddleware(RequestDelegate next, ILogger<RequestResponseLoggerMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
    }

    public async Task InvokeAsync(HttpContext httpContext)
    {
        if (!IsAuthorized(httpContext))
        {
            await HandleUnauthorizedResponse(httpContext);
            return;
        }

        // The root path is neither checked for a token nor logged.
        if (httpContext.Request.Path != "/")
        {
            await LogRequestAsync(httpContext);
        }

        await next(httpContext);
    }

    private static bool IsAuthorized(HttpContext httpContext)
    {
        if (httpContext.Request.Path == "/")
        {
            return true;
        }

        var tokenFromRequest = httpContext.Request.Headers["AuthorizationToken"];
        var requiredToken = Environment.GetEnvironmentVariable("AuthorizationToken");

        // Access is refused when the variable is unset or empty, or when the header is missing,
        // repeated or null.
        if (string.IsNullOrEmpty(requiredToken) || tokenFromRequest.Count != 1 || tokenFromRequest[0] is null)
        {
            return false;
        }

        // FixedTimeEquals returns false for inputs of different lengths, and for equal lengths its
        // time does not depend on where the bytes differ.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(tokenFromRequest[0]!),
            Encoding.UTF8.GetBytes(requiredToken));
    }

    private static async Task HandleUnauthorizedResponse(HttpContext httpContext)
    {
        httpContext.Response.ContentType = "application/json";
        httpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;

        await httpContext.Response.WriteAsync(JsonSerializer.Serialize(new ErrorResponse<string>("Unauthorized")));
    }

    private async Task LogRequestAsync(HttpContext httpContext)
    {
        // The status code is read before the rest of the pipeline runs, so it shows what the
        // response holds at that moment rather than the final status.
        var logMessage =
            "INFO^" +
            $"DateTime: {DateTime.Now}^ " +
            $"Status Code: {httpContext.Response.StatusCode}^ " +
            $"Method: {httpContext.Request.Method}^ " +
            $"Path: {HttpUtility.UrlDecode(httpContext.Request.Path)}^ " +
            $"QueryString: {httpContext.Request.QueryString}^ ";
        var endpoint = httpContext.GetEndpoint();
        var hasMetadataAttr = endpoint?.Metadata.GetMetadata<LogReportMetadataAttribute>() != null;

        if (!IsExcludedPath(httpContext.Request.Path.Value))
        {
            logMessage += $"Body: {await ReadBodyFromRequest(httpContext.Request)}^ ";
        }

        if (hasMetadataAttr)
        {
            // A null result appends nothing to the entry.
            logMessage += await TryGetReportMetadataAsync(httpContext);
        }

        logger.LogInformation(logMessage);
    }

    /// <summary>
    /// Returns null as soon as the report id, the opener service, the IState in Items or the report
    /// is missing, and swallows any exception, so a logging failure never fails the request.
    /// </summary>
    private async Task<string?> TryGetReportMetadataAsync(HttpContext context)
    {
        try
        {
            var reportId = ReportIdHelper.TryGetReportId(context);
            if (string.IsNullOrEmpty(reportId)) return null;

            var opener = context.RequestServices.GetService<XBRLCoreService.Interfaces.Report.IOpenerService>();
            if (opener is null) return null;

            var state = context.Items["IState"] as XBRLCoreService.StateMachine.IState;
            if (state is null) return null;

            var report = await opener.GetReportAsync(reportId, state);
            if (report is null) return null;

            // Keeps only parameters whose key starts with "refPeriod" in any case, as "key:value"
            // pairs joined by commas; null Parameters gives "[]".
            var reportParams = string.Join(", ",
                report.Parameters?
                    .Where(p => p.Key.StartsWith("refPeriod", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Key + ":" + p.Value)
                 ?? Enumerable.Empty<string>());

            return $"TaxonomyVersion: {report.TaxonomyVersion}^ " +
                   $"EntryPoint: {report.EntryPoint}^ " +
                   $"FactsCount: {report.Data?.Count ?? 0}^ " +
                   $"ReportParams: [{reportParams}]^ ";
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Suffix match ignoring case: "/Report/UploadFile" is excluded, "/Report/UploadFiles" is not.
    /// </summary>
    private static bool IsExcludedPath(string path)
    {
        var excludedPaths = new[]
        {
            "UploadFile",
            "UploadStream",
            "Import",
            "Taxonomy/Update",
            "Register",
            "ValidateFile"
        };

        return excludedPaths.Any(excludedPath => path.EndsWith(excludedPath, StringComparison.OrdinalIgnoreCase));
    }
    private static async Task<string> ReadBodyFromRequest(HttpRequest request)
    {
        // Buffering makes the body seekable, and rewinding it afterwards lets model binding read
        // it from the start.
        request.EnableBuffering();
        string result = await PrepareBodyFrom(request);
        request.Body.Position = 0;

        return result;
    }
    private static async Task<string> PrepareBodyFrom(HttpRequest request)
    {
        var result = string.Empty;
        // In the Prod zone, bodies of paths ending in "Update" are parsed as UpdatedReport, and
        // every non-empty value is replaced by as many asterisks, so "12345" becomes "*****".
        if (Environment.GetEnvironmentVariable("ZONE_TYPE") == "Prod")
        {
            if (request.Path.Value!.EndsWith("Update"))
            {
                var updatedReport = await request.ReadFromJsonAsync<UpdatedReport>();
                foreach (var kvp in updatedReport.UpdatedOpenValues ?? [])
                {
                    foreach (var innerKey in kvp.Value.Keys)
                    {
                        if (!string.IsNullOrEmpty(kvp.Value[innerKey]))
                        {
                            updatedReport.UpdatedOpenValues[kvp.Key][innerKey] = new string('*', kvp.Value[innerKey].Length);
                        }
                    }
                }
                foreach (var cellValue in updatedReport.CellValues)
                {
                    if (!string.IsNullOrEmpty(cellValue.Value?.Value))
                    {
                        cellValue.Value.Value = new string('*', cellValue.Value.Value.Length);
                    }
                }
                result = JsonSerializer.Serialize(updatedReport, new JsonSerializerOptions() { WriteIndented = true });
                return result;
            }
        }
        // leaveOpen keeps the request stream usable after the reader is disposed; with no encoding
        // given, the reader detects a byte order mark or falls back to UTF-8.
        using var streamReader = new StreamReader(request.Body, encoding: null, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
        result = await streamReader.ReadToEndAsync();

        // Encodes line breaks so the body stays inside one field; "a\r\nb" becomes "a@`@~b", which
        // the file logger turns back into the original line breaks.
        result = result.Replace("\n", "@~")
            .Replace("\r", "@`");

        return result;
    }
}
