/*
 * Evaluates XBRL formula parameters as XPath 2 expressions. InitNamespaceManager fills a namespace
 * manager from a root element's attributes. GetXmlQualifiedName uses that manager to resolve
 * prefixed names, and the expression factory uses it as its namespaces. EvaluateParameters turns
 * each parameter into a variable, evaluating its Select against an empty xbrl instance document
 * and pulling in any other parameters it references. It then writes string results back into
 * parameters that lack a Value. The manager must be filled before prefixed names are resolved,
 * since unknown prefixes look up to null.
 */
using System.Xml;
using System.Xml.Linq;
using XBRLCoreDomain;
using XBRLCoreDomain.Storage;
using XBRLTaxonomy.Utilities;
using XPath2Expression;

namespace XBRLCoreService.Providers;

internal sealed class ParameterProvider
{
    private XmlNode? emptyInstanceDocument;
    private XPath2ExpressionFactory? expressionFactory;

    public XmlNamespaceManager NamsepaceManager { get; } = new XmlNamespaceManager(new NameTable());
    /// <summary>
    /// Created on first use with the manager's name table and a root xbrl element in the XBRL 2003
    /// instance namespace. It is the context node for every evaluation here.
    /// </summary>
    public XmlNode EmptyInstanceDocument
    {
        get
        {
            if (this.emptyInstanceDocument == null)
            {
                var doc = new XmlDocument(this.NamsepaceManager.NameTable);
                this.emptyInstanceDocument = doc;
                this.emptyInstanceDocument.AppendChild(doc.CreateElement("xbrl", "http://www.xbrl.org/2003/instance"));
            }
            return this.emptyInstanceDocument;
        }
    }

    /// <summary>
    /// Taken on first use from the factory's Instance, with this provider's namespace manager
    /// attached.
    /// </summary>
    private XPath2ExpressionFactory ExpressionFactory
    {
        get
        {
            if (this.expressionFactory == null)
            {
                this.expressionFactory = XPath2ExpressionFactory.Instance;
                this.expressionFactory.Namespaces = this.NamsepaceManager;
            }
            return this.expressionFactory;
        }
    }

    /// <summary>
    /// Every root attribute is registered with its local name as the prefix, and a plain xmlns
    /// becomes the default namespace.
    /// </summary>
    internal void InitNamespaceManager(XElement root)
    {
        foreach (var att in root.Attributes())
        {
            if (att.Name.LocalName == "xmlns")
            {
                NamsepaceManager.AddNamespace(String.Empty, att.Value);
            }
            else
            {
                NamsepaceManager.AddNamespace(att.Name.LocalName, att.Value);
            }
        }

    }

    /// <summary>
    /// With a prefix, the local part is paired with the namespace bound to that prefix, or null if
    /// the prefix is unbound. Without one, the whole name is the local name in the empty namespace.
    /// Example: p:x gives x in p's namespace.
    /// </summary>
    internal StorageXmlQualifiedName GetXmlQualifiedName(string fullName)
    {
        var prefix = fullName.GetPrefix();
        var localName = fullName.GetLocalName();

        StorageXmlQualifiedName xmlQualifiedName;

        if (prefix != string.Empty)
        {
            var nsName = NamsepaceManager.LookupNamespace(prefix);
            xmlQualifiedName = new StorageXmlQualifiedName(localName, nsName);
        }
        else
        {
            xmlQualifiedName = new StorageXmlQualifiedName(fullName, string.Empty);
        }

        return xmlQualifiedName;
    }

    /// <summary>
    /// An empty but non-null Value has already produced an empty-string variable above, yet it is
    /// still replaced here from Select.
    /// </summary>
    internal IEnumerable<IExpressionVariable> EvaluateParameters(List<Parameter> parameters)
    {
        // ToList runs the lazy PrepareParameters once, so each value is evaluated a single time
        // here.
        var defaultExpressionVariables = PrepareParameters(parameters).ToList();

        foreach (var parameter in parameters)
        {
            if (string.IsNullOrEmpty(parameter.Value))
            {
                parameter.Value = EvaluateExpression(parameter.Select, defaultExpressionVariables);
            }
        }
        return defaultExpressionVariables;
    }

    private IEnumerable<IExpressionVariable> PrepareParameters(IEnumerable<Parameter> parameters)
    {
        foreach (var param in parameters)
        {
            var value = EvaluateValue(EmptyInstanceDocument, param, parameters);
            yield return new XPath2ExpressionVariable<XPath2Value>(param.XQName, value, false);
        }
    }

    /// <summary>
    /// A set Value takes precedence over Select. Otherwise, each variable in Select that matches a
    /// parameter is evaluated recursively and bound, with no caching, and unmatched variables stay
    /// unbound.
    /// </summary>
    private XPath2Value EvaluateValue(XmlNode context, Parameter parameter, IEnumerable<Parameter> parameters)
    {
        if (parameter.Value != null)
        {
            // Валидация типа параметра, т.к. типизирование дат и чисел работает иначе.
            if (parameter.Type == "xsd:date")
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read.
                return new XPath2Value(DateTime.Parse(parameter.Value));
            }

            return new XPath2Value(parameter.Value);
        }

        // This path uses Instance directly rather than the ExpressionFactory property, so the
        // namespaces are set here.
        XPath2ExpressionFactory.Instance.Namespaces = NamsepaceManager;

        var expressionParameters = new List<IExpressionVariable>();
        foreach (string varible in parameter.Select.GetVaribles())
        {
            var prefix = varible.GetPrefix();
            var localName = varible.GetLocalName();

            XmlQualifiedName varQName;
            if (prefix != string.Empty)
            {
                var ns = NamsepaceManager.LookupNamespace(prefix);
                varQName = new XmlQualifiedName(localName, ns);
            }
            else
            {
                varQName = new XmlQualifiedName(varible);
            }

            // Matching is on local name only, so parameters sharing a local name across namespaces
            // resolve to the first one.
            var reference = parameters.FirstOrDefault(x => x.XQName.Name == varQName.Name);
            if (reference != null)
            {
                expressionParameters.Add(new XPath2ExpressionVariable<XPath2Value>(varQName, EvaluateValue(context, reference, parameters), false));
            }
        }

        var expression = XPath2ExpressionFactory.Instance.GetExpression(parameter.Select);
        var expressionContext = XPath2ExpressionContextFactory.Instance.GetExpressionContext(context);
        return expression.EvaluateExpression(expressionContext, expressionParameters);
    }

    /// <summary>
    /// Evaluates any expression to a string, using the empty instance document as context.
    /// </summary>
    public string EvaluateExpression(string expression, List<IExpressionVariable> parameters)
    {
        var exp = ExpressionFactory.GetExpression(expression);
        var expressionContext = XPath2ExpressionContextFactory.Instance.GetExpressionContext(EmptyInstanceDocument);
        return exp.EvaluateExpression<string>(expressionContext, parameters);
    }
}
