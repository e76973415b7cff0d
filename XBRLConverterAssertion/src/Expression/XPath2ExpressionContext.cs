/*
 * Wraps one XElement as the context item for XPath evaluation, converting it to a processor node
 * the first time it is asked and reusing that node afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Контекст выражения xpath 2
    /// </summary>
    public class XPath2ExpressionContext : IExpressionContext, IGetXdmItem
    {
        private XdmItem xdmItem;

        private readonly Processor processor;

        private readonly XElement context;

        public XPath2ExpressionContext(Processor processor, XElement context)
        {
            this.processor = processor;
            this.context = context;
        }
        /// <summary>
        /// Возвращает XdmItem, который наследуется от IExpressionContext, и является XdmNode
        /// XdmNode наследуется от IGetXdmValue
        /// </summary>
        /// <returns>XdmItem</returns>
        public XdmItem GetXdmItem()
        {
            if (xdmItem == null)
            {
                // The element becomes an XmlNode and then a new document, and the document's first
                // child is taken, so the context is the element rather than the document node.
                // Because the node is cached, later edits to the XElement are not seen.
                IEnumerator enumerable = processor.NewDocumentBuilder()
                                          .Build(context.GetXmlNode())
                                          .EnumerateAxis(XdmAxis.Child);
                xdmItem = enumerable.GetFirst<XdmNode>();
            }
            return xdmItem;
        }
    }
}
