/*
 * Defines a BaseException subtype built from a status code and message alone.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class ParameterExeption : BaseException
{
    public ParameterExeption(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }
}
