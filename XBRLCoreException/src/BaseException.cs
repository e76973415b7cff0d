/*
 * Base exception that pairs a message and optional inner exception with an HTTP status code.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class BaseException : Exception
{
    public BaseException(HttpStatusCode statusCode, string message) : this(statusCode, message, null)
    {
    }

    public BaseException(HttpStatusCode statusCode, string message, Exception? innerException) : base(message, innerException)
    {
        StatusCode = statusCode;
    }

    /// <summary>
    /// Init-only: the constructor sets it, though an object initializer may still overwrite it.
    /// </summary>
    public HttpStatusCode StatusCode { get; init; }
}
