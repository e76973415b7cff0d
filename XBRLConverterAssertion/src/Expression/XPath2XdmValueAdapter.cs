using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Класс адаптера для хранения и считывания данных из переменных Xdm в выражениях 
    /// </summary>
    public class XPath2XdmValueAdapter : IGetXdmValue
    {
        /// <summary>
        /// хранимое значение
        /// </summary>
        public XdmValue Value { get; set; }

        /// <summary>
        /// Конструктор с указанием экземпляра
        /// </summary>
        /// <param name="value">Xdm значение</param>
        public XPath2XdmValueAdapter(XdmValue value)
        {
            Value = value;
        }

        /// <summary>
        /// Возвращает хранимое значение
        /// </summary>
        /// <returns>Xdm значение</returns>
        public XdmValue GetXdmValue()
        {
            return Value;
        }
    }
}
