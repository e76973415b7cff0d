// Replacement of the XPath engine API: processor, compiler and selector, handing parsing and evaluation to XPath2.
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Wmhelp.XPath2;

namespace XPathParser.Api;

public class Processor
{
    // XPath2's function table is process-wide: each name dispatches to the processor evaluating at the time.
    [ThreadStatic] static Processor current;
    readonly Dictionary<(string, string), ExtensionFunctionDefinition> functions = new();

    public XPathCompiler NewXPathCompiler() => new(this);
    public DocumentBuilder NewDocumentBuilder() => new();

    public void RegisterExtensionFunction(ExtensionFunctionDefinition function)
    {
        var name = function.FunctionName;
        lock (functions) functions[(name.Uri, name.LocalName)] = function;
        var resultType = function.ResultType(function.ArgumentTypes).ResultType();
        for (var arity = function.MinimumNumberOfArguments; arity <= function.MaximumNumberOfArguments; arity++)
            FunctionTable.Inst.Add(name.Uri, name.LocalName, arity, resultType, (_, provider, args) => Dispatch(name, provider, args), true);
    }

    static object Dispatch(QName name, IContextProvider provider, object[] args)
    {
        ExtensionFunctionDefinition definition = null;
        if (current != null) lock (current.functions) current.functions.TryGetValue((name.Uri, name.LocalName), out definition);
        if (definition == null)
            throw new XPath2Exception("XPST0017", $"Cannot find a matching function named {name.Uri}:{name.LocalName}");
        var call = definition.MakeFunctionCall();
        call.SupplyStaticContext(new StaticContext());
        var types = definition.ArgumentTypes ?? Array.Empty<XdmSequenceType>();
        var arguments = new XdmValue[args.Length];
        for (var i = 0; i < args.Length; i++)
            arguments[i] = Conv.Argument(args[i], types.Length == 0 ? null : types[Math.Min(i, types.Length - 1)]);
        var context = provider?.Context;
        var item = context == null ? null : context is XPathNavigator nav ? new XdmNode(nav.Clone()) : (XdmItem)XdmAtomicValue.Wrap(Conv.Raw(context));
        return Conv.ToXPath2(call.Call(arguments, new DynamicContext(item)));
    }

    internal T Run<T>(Func<T> work, string expression, XPathCompiler compiler)
    {
        var previous = current;
        current = this;
        try { return work(); }
        catch (XPath2Exception e) when (Translate(e, expression, compiler) is string message) { throw new XPath2Exception(message, e); }
        finally { current = previous; }
    }

    // Error texts the callers match: an unbound variable, a date without two-digit month/day, several items for fn:string.
    static string Translate(XPath2Exception e, string expression, XPathCompiler compiler)
    {
        Match m;
        if (e.ErrorCode == "XPST0008" && (m = Regex.Match(e.Message, "^Qname (.*) is not defined")).Success)
        {
            var name = m.Groups[1].Value;
            var i = name.LastIndexOf(':');
            string uri = i < 0 ? "" : name[..i], local = name[(i + 1)..];
            var prefix = compiler.PrefixOf(uri, local);
            return "No value has been supplied for variable $" + (string.IsNullOrEmpty(prefix) ? "" : prefix + ":") + local;
        }
        if ((m = Regex.Match(e.Message, @"^Input string (\d+)-(\d+)-(\d+) has invalid format for type xs:date")).Success
            && (m.Groups[2].Length < 2 || m.Groups[3].Length < 2))
            return $"Invalid date \"{m.Groups[1]}-{m.Groups[2]}-{m.Groups[3]}\" ({(m.Groups[2].Length < 2 ? "Month" : "Day")} must be two digits)";
        if (e.ErrorCode == "XPDY0050" && Regex.IsMatch(expression, @"\bstring\s*\("))
            return "A sequence of more than one item is not allowed as the first argument of fn:string()";
        return null;
    }
}

public class DocumentBuilder
{
    // Gives a document node; a node other than a document is copied into a new document of its own.
    public XdmNode Build(XmlNode node)
    {
        if (node is not XmlDocument document)
        {
            document = new XmlDocument();
            document.AppendChild(document.ImportNode(node, true));
        }
        return new XdmNode(document.CreateNavigator());
    }
}

public class XPathCompiler
{
    readonly Processor processor;
    readonly XmlNamespaceManager namespaces = new(new NameTable());
    readonly List<QName> variables = new();

    internal XPathCompiler(Processor processor) => this.processor = processor;

    public void DeclareNamespace(string prefix, string uri)
    {
        if (prefix is not ("xml" or "xmlns")) namespaces.AddNamespace(prefix, uri);
    }

    // XPath2 resolves variables when evaluating; the declaration keeps the prefix for messages.
    public void DeclareVariable(QName name) => variables.Add(name);

    internal string PrefixOf(string uri, string local) =>
        variables.LastOrDefault(v => v.Uri == uri && v.LocalName == local)?.Prefix ?? namespaces.LookupPrefix(uri);

    /// <summary>
    /// The declared variables are not given to XPath2 here, so an undeclared variable fails only
    /// when evaluated, as XPST0008 reworded by Translate. The library's compiler rejects it at
    /// compile time.
    /// </summary>
    public XPathExecutable Compile(string source) =>
        new(processor, this, source, processor.Run(() => XPath2Expression.Compile(source, namespaces), source, this));
}

public class XPathExecutable
{
    readonly Processor processor;
    readonly XPathCompiler compiler;
    readonly string source;
    readonly XPath2Expression expression;

    internal XPathExecutable(Processor processor, XPathCompiler compiler, string source, XPath2Expression expression)
    {
        this.processor = processor;
        this.compiler = compiler;
        this.source = source;
        this.expression = expression;
    }

    public XPathSelector Load() => new(processor, compiler, source, expression);
}

public class XPathSelector
{
    readonly Processor processor;
    readonly XPathCompiler compiler;
    readonly string source;
    readonly XPath2Expression expression;
    readonly Dictionary<XmlQualifiedName, XdmValue> variables = new();

    internal XPathSelector(Processor processor, XPathCompiler compiler, string source, XPath2Expression expression)
    {
        this.processor = processor;
        this.compiler = compiler;
        this.source = source;
        this.expression = expression;
    }

    public XdmItem ContextItem { get; set; }

    public void SetVariable(QName name, XdmValue value) => variables[name.ToXmlQualifiedName()] = value;

    public XdmValue Evaluate() => processor.Run(() =>
    {
        var values = variables.ToDictionary(v => v.Key, v => Conv.ToXPath2(v.Value));
        var provider = ContextItem switch
        {
            XdmNode { Navigator: { } nav } => new NodeProvider(nav.Clone()),
            XdmAtomicValue a => new NodeProvider(new XPath2Item(a.Raw)),
            _ => null
        };
        return Conv.ToXdm(expression.Evaluate(provider, values));
    }, source, compiler);

    public XdmItem EvaluateSingle()
    {
        var value = Evaluate();
        return value.Count == 0 ? null : value.GetList()[0];
    }

    public bool EffectiveBooleanValue()
    {
        var items = Evaluate().GetList();
        if (items.Count == 0) return false;
        if (items[0] is XdmNode) return true;
        if (items.Count > 1)
            throw new XPath2Exception("FORG0006", "Effective boolean value is not defined for a sequence of two or more items starting with an atomic value");
        return CoreFuncs.GetBooleanValue(((XdmAtomicValue)items[0]).Raw);
    }
}

// Conversions between XPath2 values and Xdm values.
internal static class Conv
{
    internal static object Raw(XPathItem item) => item.TypedValue;

    internal static XdmValue ToXdm(object value)
    {
        switch (value)
        {
            case null or Undefined: return XdmEmptySequence.Instance;
            case XPath2NodeIterator iterator:
                var items = new List<XdmItem>();
                foreach (XPathItem item in iterator) items.Add(Item(item));
                return new XdmValue(items).Simplify();
            case XPathItem item: return Item(item);
            default: return XdmAtomicValue.Wrap(value);
        }
    }

    static XdmItem Item(XPathItem item) => item is XPathNavigator nav ? new XdmNode(nav.Clone()) : XdmAtomicValue.Wrap(Raw(item));

    // Nodes given for an atomic parameter (other than xs:QName) are atomised to their string value.
    internal static XdmValue Argument(object value, XdmSequenceType type)
    {
        var xdm = ToXdm(value);
        if (type?.ItemType is XdmAtomicType atomic && !atomic.Name.Equals(QName.XS_QNAME))
            xdm = new XdmValue(xdm.Select(i => i is XdmNode n ? new XdmAtomicValue(n.StringValue) : i)).Simplify();
        return xdm;
    }

    internal static object ToXPath2(XdmValue value)
    {
        var items = value?.Where(i => i is not XdmNode { Navigator: null }).ToList() ?? new List<XdmItem>();
        if (items.Count == 0) return EmptyIterator.Shared;
        if (items.Count == 1) return items[0] is XdmNode n ? n.Navigator.Clone() : ((XdmAtomicValue)items[0]).Raw;
        return new NodeIterator(items.Select(i => i is XdmNode n ? n.Navigator.Clone() : (XPathItem)new XPath2Item(((XdmAtomicValue)i).Raw)).ToList());
    }

    internal static XPath2ResultType ResultType(this XdmSequenceType type) => type.ItemType switch
    {
        XdmNodeKind => XPath2ResultType.NodeSet,
        XdmAtomicType a when a.Name.Equals(QName.XS_BOOLEAN) => XPath2ResultType.Boolean,
        XdmAtomicType a when a.Name.Equals(QName.XS_STRING) => XPath2ResultType.String,
        XdmAtomicType a when a.Name.Equals(QName.XS_INTEGER) => XPath2ResultType.Number,
        XdmAtomicType a when a.Name.Equals(QName.XS_QNAME) => XPath2ResultType.QName,
        _ => XPath2ResultType.Any
    };
}
