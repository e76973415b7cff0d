/*
 * Exception type offering the standard message-only and message-with-inner-exception constructors.
 */
using System;

namespace XBRLConverter.Assertion.Utilities
{
	/// <summary>
	/// Generic Validator Exception
	/// </summary>
	public class XbrlException : Exception
	{
		public XbrlException(string message):base(message)
		{
		}
		public XbrlException(string message, Exception inner):base(message, inner)
		{
		}
	}	
}
