/*
 * Wraps an evaluation result, or a string or date value, as an XdmValue and converts it to a CLR
 * type on request. For bool, GetResult takes the XPath effective boolean value. For other types it
 * returns default for an empty sequence and converts an atomic value's typed value, with QNames
 * turned into an XmlQualifiedName or its string. Attribute and text nodes use their string value,
 * and anything else uses ToString, each passed through Convert.ChangeType.
 */
using System.Xml;
using XPath2Expression.Utilities;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XPath2Expression;

/// <summary>
/// xPath evaluation result as <see cref="XdmValue"/> adapter
/// </summary>
public class XPath2Value : IGetXdmValue
{
    XPathCompiler compiler;
    /// <summary>
    /// Each value creates its own compiler on first use, from the shared processor.
    /// </summary>
    XPathCompiler Compiler => compiler ?? (compiler = XPath2Processor.Instance.Processor.NewXPathCompiler());

    internal XPath2Value(XdmValue value)
    {
        Value = value;
    }
    public XPath2Value(string value)
    {
        Value = new XdmAtomicValue(value);
    }
    public XPath2Value(DateTime value)
    {
        Value = new XdmAtomicValue(value);
    }
    public XdmValue Value { get; private set; }


    public XdmValue GetXdmValue()
    {
        return Value;
    }

    public T GetResult<T>()
    {
        if (typeof(T) == typeof(bool))
        {
            // Evaluates "$vv1" bound to the value, so XPath rules apply: for example an empty
            // sequence gives false and a non-empty string gives true.
            Compiler.DeclareVariable(new QName("vv1"));
            var selector1 = Compiler.Compile("$vv1").Load();
            selector1.SetVariable(new QName("vv1"), Value);
            return (T)(object)selector1.EffectiveBooleanValue();
        }
        
        if (Value.Simplify() is XdmEmptySequence)
            return default;

        if (Value.Simplify() is XdmAtomicValue a)
        {
            if (a.Value is not QName qName)
                return (T)Convert.ChangeType(a.Value, typeof(T));
            else
            {
                var qn = qName.ToXmlQualifiedName();
                if (typeof(T) == typeof(XmlQualifiedName))
                    return (T)(object)qn;
                else if (typeof(T) == typeof(string))
                    return (T)(object)qn.ToString();
            }
            // Reached when a QName is requested as a type other than XmlQualifiedName or string.
            return (T)Convert.ChangeType(qName.ToXmlQualifiedName(), typeof(T));
        }

        if ((Value.Simplify() is XdmNode n) && (n.NodeKind.ToString() == "Attribute" || n.NodeKind.ToString() == "Text"))
            return (T)Convert.ChangeType(n.StringValue, typeof(T));
        return (T)Convert.ChangeType(Value.ToString(), typeof(T));
    }
}
