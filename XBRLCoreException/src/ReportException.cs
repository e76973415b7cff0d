/*
 * Defines a BaseException subtype whose two constructors pass a status code, message and optional
 * wrapped exception to the base unchanged.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class ReportException : BaseException
{
    public ReportException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }

    public ReportException(HttpStatusCode statusCode, string message, Exception exception) : base(statusCode, message, exception)
    {
    }
}
