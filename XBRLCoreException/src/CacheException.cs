/*
 * Defines a BaseException subtype that carries an HTTP status code, with or without a wrapped
 * inner exception.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class CacheException : BaseException
{
    public CacheException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }

    public CacheException(HttpStatusCode statusCode, string message, Exception exception) : base(statusCode, message, exception)
    {
    }
}
