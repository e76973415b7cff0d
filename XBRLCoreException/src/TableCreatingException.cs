/*
 * Defines a BaseException subtype with one constructor that passes the status code and message on
 * without an inner exception.
 */
using System.Net;

namespace XBRLCoreException.Exceptions;

public class TableCreatingException : BaseException
{
    public TableCreatingException(HttpStatusCode statusCode, string message) : base(statusCode, message)
    {
    }
}
