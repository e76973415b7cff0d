/*
 * Adds the two custom middlewares to the pipeline. Middleware runs in the order it is added, so
 * the error handler catches exceptions from the request logger only when it is registered first.
 */
using Microsoft.AspNetCore.Builder;
using XBRLCore.Middleware.CustomException;
using XBRLCore.Middleware.CustomLogger;

namespace XBRLCore.Middleware.Extensions;

public static class ExtensionsMiddleware
{
    public static IApplicationBuilder UseErrorHandlerMiddleware(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<ErrorHandlerMiddleware>();
    }
    public static IApplicationBuilder UseRequestResponseLoggerMiddleware(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<RequestResponseLoggerMiddleware>();
    }
}
