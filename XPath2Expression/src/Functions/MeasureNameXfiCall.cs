using System.Linq;
using XPathParser.Api;
using XPath2Expression.Functions;

namespace XPath2Expression.Functions
{
    /// <summary>
    /// Resolves the measure element's text, a prefixed name, to a QName against the element's
    /// in-scope namespaces.
    /// </summary>
    public class MeasureNameXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            if (!arguments.Any<XdmValue>() || arguments[0] is XdmEmptySequence)
                return XdmEmptySequence.Instance;
            XPathSelector selector = XPath2Processor.Instance.Processor.NewXPathCompiler().Compile("resolve-QName(normalize-space(.), .)").Load();
            selector.ContextItem = (XdmNode)arguments[0];
            return selector.Evaluate();
        }
    }
}
