using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Получение ХдмItem  для выражения
    /// </summary>
    public interface IGetXdmItem
    {
        /// <summary>
        /// Returns the item used as the context item of an XPath evaluation.
        /// </summary>
        XdmItem GetXdmItem();
    }
}
