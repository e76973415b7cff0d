using System;

namespace XPath2Expression.Functions
{
    /// <summary>
    /// Put all the faults in this class.
    /// </summary>
    class XfiException : Exception
    {
        /// <summary>
        /// Carries a message for faults raised by these functions; the second overload keeps the
        /// underlying exception as the inner cause.
        /// </summary>
        public XfiException(string Message) : base(Message) { }

        public XfiException(string Message, Exception Inner) : base(Message, Inner) { }
    }
}
