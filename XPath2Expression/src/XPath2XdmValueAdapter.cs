/*
 * Lets a ready XdmValue serve wherever an IGetXdmValue is expected, such as a variable value;
 * GetXdmValue returns it unchanged.
 */
using XPathParser.Api;

namespace XPath2Expression;

public class XPath2XdmValueAdapter : IGetXdmValue
{
    public XdmValue Value { get; private set; }

    public XPath2XdmValueAdapter(XdmValue value)
    {
        Value = value;
    }

    public XdmValue GetXdmValue()
    {
        return Value;
    }
}
