using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Переменная выражения
    /// </summary>
    public interface IExpressionVariable:IGetXdmValue
    {
        /// <summary>
        /// May carry a namespace prefix that must be declared among the expression namespaces.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Как переменная последовательности? 
        /// </summary>
        bool BindAsSequence { get; set; }
    }
}
