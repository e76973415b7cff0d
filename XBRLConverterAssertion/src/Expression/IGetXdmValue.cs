using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Получение ХдмValue  для выражения
    /// </summary>
    public interface IGetXdmValue
    {
        /// <summary>
        /// Возвращает значение Xdm
        /// </summary>
        /// <returns></returns>
        XdmValue GetXdmValue();
    }
}
