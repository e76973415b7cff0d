using System.Xml;
using XPathParser.Api;
using XPathParser.Hej.om;
namespace XPath2Expression;

/// <summary>
/// Creates one XPath2Expression per expression string and caches it, built against a shared
/// namespace manager and processor. The processor defaults to the shared XPath2Processor. The
/// namespace manager is created on first read with the xfi, fn and xbrli prefixes. Clear empties
/// the cache, and Dispose also drops the static instance.
/// </summary>
public class XPath2ExpressionFactory: IExpressionFactory, IDisposable
{
    protected Processor processor=null;
    public Processor Processor
    {
        get => processor ?? XPath2Processor.Instance.Processor;
        set => processor = value; }

    protected XmlNamespaceManager namespaces=null;
    public XmlNamespaceManager Namespaces
    {
        get {
            if (namespaces == null)
            {
                namespaces = new(new NameTable());
                namespaces.AddNamespace("xfi", "http://www.xbrl.org/2008/function/instance");
                namespaces.AddNamespace("fn", "http://www.w3.org/2005/xpath-functions");
                namespaces.AddNamespace("xbrli", "http://www.xbrl.org/2003/instance");
            }
            return namespaces;
        }
        // Assigning merges rather than replaces: only prefixes not yet declared are added, and
        // empty and xmlns are skipped, so existing mappings win. Assigning null changes nothing.
        set
        {
            if (value != null)
            {
                foreach (var ns in value)
                {
                    var prefix = ns as string;
                    if (prefix != null && prefix != string.Empty && prefix!="xmlns" && !Namespaces.HasNamespace(prefix))
                    {
                        Namespaces.AddNamespace(prefix, value.LookupNamespace(prefix));
                    }
                }
            }
        }
    }

    protected Dictionary<string, IExpression> expressions = new();
    static XPath2ExpressionFactory instance = null;

    public static XPath2ExpressionFactory Instance => instance ?? (instance = new ());

    /// <summary>
    /// Keyed by the exact expression text, so the same string returns the same compiled instance
    /// until Clear.
    /// </summary>
    public virtual IExpression GetExpression(string expression)
    {
        if(expressions.TryGetValue(expression, out var cachedExpression))
            return cachedExpression;
        var xpe = new XPath2Expression(Processor, Namespaces, expression);
        expressions.TryAdd(expression, xpe);
        return xpe;
    }

    public void Clear()
    {
        expressions?.Clear();
    }

    public void Dispose()
    {
        Clear();
        instance = null;
    }
}
