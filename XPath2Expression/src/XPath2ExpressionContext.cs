using System.Xml;
using XPath2Expression.Utilities;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XPath2Expression;

/// <summary>
/// Adapts an XmlNode into the evaluator's context item. On the first call GetXdmItem builds an XDM
/// document from the node and takes its first child node; later calls return that same item.
/// </summary>
public class XPath2ExpressionContext : IExpressionContext, IGetXdmItem
{
    readonly Processor processor;
    readonly XmlNode context;

    XdmItem xdmItem;

    public XPath2ExpressionContext(Processor processor, XmlNode context)
    {
        this.processor = processor;
        this.context = context;
    }


    public XdmItem GetXdmItem()
    {
        if (xdmItem==null)
        {
            xdmItem = processor.NewDocumentBuilder().Build(context).EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>();
        }
        return xdmItem;
    }
}
