using XPathParser.Api;

namespace XPath2Expression
{
    /// <summary>
    /// If expressions wants the XdmItem, implements this interface and provide the facility of returning the XdmItem.
    /// </summary>
    public interface IGetXdmItem
    {
        /// <summary>
        /// Method to return the XdmItem.
        /// </summary>
        /// <returns>XdmItem</returns>
        XdmItem GetXdmItem();
    }
}
