// Replacement of the XPath engine API: names, item/sequence types and extension functions, run by XPath2's function table.
using System.Xml;

namespace XPathParser.Api;

public class QName
{
    const string XS = "http://www.w3.org/2001/XMLSchema";
    public static readonly QName XS_STRING = new("xs", XS, "string"), XS_BOOLEAN = new("xs", XS, "boolean"),
        XS_INTEGER = new("xs", XS, "integer"), XS_QNAME = new("xs", XS, "QName");

    public QName(string local) : this("", "", local) { }
    public QName(string uri, string lexical)
    {
        var i = lexical.IndexOf(':');
        (Prefix, Uri, LocalName) = (i < 0 ? "" : lexical[..i], uri, lexical[(i + 1)..]);
    }
    public QName(string prefix, string uri, string local) => (Prefix, Uri, LocalName) = (prefix, uri, local);

    public string LocalName { get; }
    public string Prefix { get; }
    internal string Uri { get; }
    public XmlQualifiedName ToXmlQualifiedName() => new(LocalName, Uri);
    public override bool Equals(object obj) => obj is QName q && q.LocalName == LocalName && (q.Uri ?? "") == (Uri ?? "");
    public override int GetHashCode() => LocalName.GetHashCode();
    public override string ToString() => string.IsNullOrEmpty(Prefix) ? LocalName : Prefix + ":" + LocalName;
}

public abstract class XdmItemType { }
public class XdmAnyItemType : XdmItemType { public static XdmAnyItemType Instance { get; } = new(); }
public class XdmNodeKind : XdmItemType { public static XdmNodeKind Element { get; } = new(); }
public class XdmAtomicType : XdmItemType
{
    internal QName Name { get; private init; }
    public static XdmAtomicType BuiltInAtomicType(QName name) => new() { Name = name };
}

public class XdmSequenceType
{
    internal XdmItemType ItemType { get; }
    /// <summary>
    /// The occurrence indicator is ignored and only the item type is kept, unlike the library's
    /// sequence type, which also records the occurrence.
    /// </summary>
    public XdmSequenceType(XdmItemType itemType, char occurrenceIndicator) => ItemType = itemType;
}

public abstract class ExtensionFunctionDefinition
{
    public abstract QName FunctionName { get; }
    public abstract int MinimumNumberOfArguments { get; }
    public abstract int MaximumNumberOfArguments { get; }
    public abstract XdmSequenceType[] ArgumentTypes { get; }
    public abstract XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes);
    public virtual bool TrustResultType => false;
    public abstract ExtensionFunctionCall MakeFunctionCall();
}

public abstract class ExtensionFunctionCall
{
    public virtual void SupplyStaticContext(StaticContext context) { }
    public virtual void CopyLocalData(ExtensionFunctionCall destination) { }
    public abstract XdmValue Call(XdmValue[] arguments, DynamicContext context);
}

public class DynamicContext
{
    internal DynamicContext(XdmItem contextItem) => ContextItem = contextItem;
    public XdmItem ContextItem { get; }
}

/// <summary>
/// Empty here, whereas the library's static context exposes members such as the base URI.
/// </summary>
public class StaticContext { }
