/*
 * Defines a BaseException subtype whose three-argument constructor keeps the caught exception as
 * InnerException alongside the status code.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class RoleCasheException : BaseException
{
    public RoleCasheException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }

    public RoleCasheException(HttpStatusCode statusCode, string message, Exception exception) : base(statusCode, message, exception)
    {
    }
}
