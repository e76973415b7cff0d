using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Объект компиляции и выполнения выражений
    /// </summary>
    public interface IProcessor
    {
        /// <summary>
        /// Объект компиляции и выполнения выражений XPath
        /// </summary>
        Processor Processor { get; }
    }
}
