using System.Xml;
using XPath2Expression.Utilities;
using XPathParser.Api;

namespace XPath2Expression;
/// <summary>
/// Pairs a qualified variable name with a value source T. GetXdmValue passes the value through,
/// except that when BindAsSequence is false a value with more than one item is cut down.
/// </summary>
public class XPath2ExpressionVariable<T>: IExpressionVariable, IGetXdmValue
    where T : IGetXdmValue
{
    public XmlQualifiedName Name { get; set; }
    public bool BindAsSequence { get; set; }
    public T Value { get; set; }
    public XPath2ExpressionVariable(XmlQualifiedName name, T value, bool bindAsSequence=false)
    {
        Name = name;
        Value = value;
        BindAsSequence = bindAsSequence;
    }


    public virtual XdmValue GetXdmValue()
    {
        var xdmValue = Value.GetXdmValue();
        // Example: a three-item value with BindAsSequence false binds as its first item only.
        if (!BindAsSequence && xdmValue.Count > 1)
        {
            xdmValue = xdmValue.GetEnumerator().GetFirst<XdmItem>();
        }
        return xdmValue;
    }
}
