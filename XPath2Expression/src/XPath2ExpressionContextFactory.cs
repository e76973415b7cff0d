using System.Xml;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XPath2Expression;
/// <summary>
/// Hands out one expression context per XmlNode, cached in a dictionary, and offers a static
/// instance created on first use. The processor is the shared XPath2Processor unless one is set.
/// Clear empties this cache and the expression factory's cache, and Dispose also drops the static
/// instance, so the next Instance access creates a new one.
/// </summary>
public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable
{
    protected Dictionary<XmlNode, IExpressionContext> contexts = new();

    protected Processor processor = null;
    public Processor Processor
    {
        get => processor ?? XPath2Processor.Instance.Processor; 
        set => processor = value;
    }

    static XPath2ExpressionContextFactory instance = null;
    public static XPath2ExpressionContextFactory Instance => instance ?? (instance = new());

    public IExpressionContext GetExpressionContext(XmlNode context)
    {
        if (contexts.TryGetValue(context, out var cachedContext))
            return cachedContext;
        var expressionContext = new XPath2ExpressionContext(Processor, context);
        contexts.Add(context, expressionContext);
        return expressionContext;
    }

    public void Clear()
    {
        contexts?.Clear();
        XPath2ExpressionFactory.Instance.Clear();
    }

    public void Dispose()
    {
        Clear();
        instance = null;
    }
}
