using XPathParser.Api;

namespace XPath2Expression
{
	/// <summary>
	/// If expressions wants the XdmValue, implements this interface and provide the facility of returning the XdmValue.
	/// </summary>
	public interface IGetXdmValue
    {
		/// <summary>
		/// Method to return the XdmValue.
		/// </summary>
		/// <returns>XdmValue</returns>
		XdmValue GetXdmValue();
	}
}
