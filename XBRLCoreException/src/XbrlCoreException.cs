/*
 * Defines a BaseException subtype whose constructors pass their arguments straight to
 * BaseException, which stores the status code.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class XbrlCoreException : BaseException
{
    public XbrlCoreException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }

    public XbrlCoreException(HttpStatusCode statusCode, string message, Exception exception) : base(statusCode, message, exception)
    {
    }
}
