/*
 * Wraps the rest of the request pipeline and turns any exception that escapes it into a JSON error
 * body, with a status code chosen by exception type. GetErrorResponse both picks the status and
 * message and calls LogError, so the failure is logged before the response is written. Whether or
 * not an exception occurred, the finally step looks for a performance-tracker id in
 * HttpContext.Items. When it finds one, it logs that tracker's state and elapsed time and then
 * removes the id. AppException is a plain exception type that is mapped to 400.
 */
using Prometheus;
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using XBRLCore.Infrastructure;
using XBRLCore.Middleware.Helpers;
using XBRLCoreException.Exceptions;
using XBRLCoreService.StateMachine;
using XBRLCoreService.Utilities;

namespace XBRLCore.Middleware.CustomException;

public class AppException : Exception
{
    public AppException() : base() { }

    public AppException(string message) : base(message) { }

    /// <summary>
    /// Formats with the current culture, so AppException("Report {0} missing", 42) carries the
    /// message "Report 42 missing".
    /// </summary>
    public AppException(string message, params object[] args)
        : base(string.Format(CultureInfo.CurrentCulture, message, args))
    {
    }
}

public class ErrorHandlerMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<ErrorHandlerMiddleware> logger;

    public ErrorHandlerMiddleware(RequestDelegate next, ILogger<ErrorHandlerMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await next(context);
        }
        catch (Exception error)
        {
            await HandleExceptionAsync(context, error);
        }
        finally
        {
            // Runs after a normal response and after an error response alike.
            LogPerformanceMetrics(context);
        }
    }

    private async Task HandleExceptionAsync(HttpContext context, Exception error)
    {
        var response = context.Response;
        response.ContentType = "application/json";

        var (statusCode, errorMessage) = GetErrorResponse(error, context);

        response.StatusCode = statusCode;

        var result = JsonSerializer.Serialize(new ErrorResponse<string>(errorMessage), new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        await response.WriteAsync(result);
    }

    private (int statusCode, string message) GetErrorResponse(Exception error, HttpContext context)
    {
        int statusCode;
        string message;

        // Cases are tested from top to bottom: a BaseException keeps its own status code, and only
        // a BadGateway HttpRequestException gets 502, while every other HttpRequestException falls
        // through to 500.
        switch (error)
        {
            case BaseException ex:
                statusCode = (int)ex.StatusCode;
                message = "Core: " + GetMessageWithInnerException(error);
                break;
            case AppException:
            case ArgumentNullException:
                statusCode = (int)HttpStatusCode.BadRequest;
                message = "Core: Внутренняя ошибка ." + GetMessageWithInnerException(error);
                break;
            case KeyNotFoundException:
                statusCode = (int)HttpStatusCode.NotFound;
                message = "Core: Не найден." + GetMessageWithInnerException(error);
                break;
            // Unlike the other cases, this one shows only the outer message, without type names or
            // inner exceptions.
            case UnauthorizedAccessException:
                statusCode = (int)HttpStatusCode.Unauthorized;
                message = "Core: Не авторизован." + error.Message;
                break;
            case HttpRequestException { StatusCode: HttpStatusCode.BadGateway }:
                statusCode = (int)HttpStatusCode.BadGateway;
                message = "Core: Плохой шлюз." + GetMessageWithInnerException(error);
                break;
            default:
                statusCode = (int)HttpStatusCode.InternalServerError;
                message = "Core: " + GetMessageWithInnerException(error);
                break;
        }

        LogError(statusCode, error, context);

        return (statusCode, message);
    }

    /// <summary>
    /// Recurses along the InnerException chain, adding one "Type: Message;" line per level; an
    /// InvalidOperationException "a" wrapping a KeyNotFoundException "b" gives
    /// "InvalidOperationException: a;" followed by "KeyNotFoundException: b;".
    /// </summary>
    private string GetMessageWithInnerException(Exception ex)
    {
        var messageBuilder = new System.Text.StringBuilder(
            $"{ex.GetType().Name}: {ex.Message};{Environment.NewLine}");

        if (ex.InnerException != null)
        {
            messageBuilder.Append(GetMessageWithInnerException(ex.InnerException));
        }

        return messageBuilder.ToString();
    }
    /// <summary>
    /// Builds a "^ "-separated entry that the file logger splits into indented lines; controller
    /// and action default to "Unknown..." when the endpoint is not an MVC action.
    /// </summary>
    private void LogError(int statusCode, Exception ex, HttpContext context)
    {
        var endpoint = context.GetEndpoint();

        var routePattern = endpoint?.Metadata
            .GetMetadata<Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor>()?
            .ControllerName ?? "UnknownController";

        var actionName = endpoint?.Metadata
            .GetMetadata<Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor>()?
            .ActionName ?? "UnknownAction";

        string? reportId = null;

        // The report id is looked up only for endpoints marked with CustomLogReportIdAttribute.
        if (context.GetEndpoint()?.Metadata.GetMetadata<CustomLogReportIdAttribute>() != null)
        {
            reportId = ReportIdHelper.TryGetReportId(context);
        }

        // Line breaks in the exception text become spaces so that the stack trace stays inside one
        // field.
        var logMessage =
            "ERROR^" +
            $"DateTime: {DateTime.Now}^ " +
            $"Status Code: {statusCode}^ " +
            $"Method: {actionName}^ " +
            $"Path: {routePattern}/{actionName}^ " +
            (reportId != null ? $"ReportId: {reportId}^ " : "") +
            "Внутренняя ошибка ядра: " + ex.ToString().Replace(Environment.NewLine, " ") + "^ " +
            $"Body: {context.Request.Body}";

        logger.LogError(logMessage);
    }
    private void LogPerformanceMetrics(HttpContext context)
    {
        // Acts only when Items holds a Guid under this key, and removes the key once the tracker
        // has been logged.
        if (context.Items.TryGetValue("PerformanceTrackerId", out var performanceTrackerObj) && performanceTrackerObj is Guid performanceTrackerId)
        {
            var performanceTracker = PerformanceTracker.GetInstanceById(performanceTrackerId);
            LogExecutionState(performanceTracker);
            LogElapsedTime(performanceTracker);
            context.Items.Remove("PerformanceTrackerId");
        }
    }

    private void LogExecutionState(PerformanceTracker performanceTracker)
    {
        if (performanceTracker.State != null)
        {
            logger.LogInformation(performanceTracker.State.Print());
        }
    }

    /// <summary>
    /// The elapsed time is logged, and the tracker released, only while its timer is running.
    /// </summary>
    private void LogElapsedTime(PerformanceTracker performanceTracker)
    {
        if (performanceTracker.IsTimerRunning)
        {
            logger.LogInformation($"Время выполнения составило {performanceTracker.ElapsedTime.TotalSeconds} секунд.");
            PerformanceTracker.Release(performanceTracker);
        }
    }
}
