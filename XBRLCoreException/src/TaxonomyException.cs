/*
 * Defines a BaseException subtype that carries an HTTP status code and can wrap an underlying
 * exception as InnerException.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class TaxonomyException : BaseException
{
    public TaxonomyException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }

    public TaxonomyException(HttpStatusCode statusCode, string message, Exception exception) : base(statusCode, message, exception)
    {
    }
}
