/*
 * Exception carrying only a message, passed unchanged to System.Exception.
 */
using System;

namespace XBRLAssertion.Exception
{
    internal class ValidationException : System.Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
