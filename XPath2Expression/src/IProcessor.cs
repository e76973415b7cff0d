using XPathParser.Api;

namespace XPath2Expression
{
    /// <summary>
    /// Provides functionality of returning the shared OR individual XPath processor.
    /// </summary>
    public interface IProcessor
    {
        /// <summary>
        /// Getter for Processor class.
        /// </summary>
        public Processor Processor
        {
            // Implementations may return either a shared processor or one of their own.
            get;
        }
    }
}
