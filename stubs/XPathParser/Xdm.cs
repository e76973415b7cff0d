// Replacement of the XPath engine API: the Xdm values, over XPath2's values and XPathNavigator nodes.
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using Wmhelp.XPath2;
using Wmhelp.XPath2.Value;
using XPathParser.Hej.om;

namespace XPathParser.Api;

public class XdmValue : IEnumerable<XdmItem>
{
    readonly List<XdmItem> items;

    public XdmValue(IEnumerable<XdmItem> items) => this.items = items.ToList();
    public XdmValue(IEnumerator<XdmItem> items)
    {
        this.items = new List<XdmItem>();
        while (items.MoveNext()) this.items.Add(items.Current);
    }
    protected XdmValue() => items = this is XdmItem item ? new List<XdmItem> { item } : new List<XdmItem>();

    public bool Empty => items.Count == 0;
    public int Count => items.Count;
    public IList<XdmItem> GetList() => new List<XdmItem>(items);
    public XdmValue Simplify() => items.Count == 0 ? XdmEmptySequence.Instance : items.Count == 1 ? items[0] : this;
    public GroundedValue Unwrap() => new Grounded(this);
    public IEnumerator<XdmItem> GetEnumerator() => new XdmEnumerator<XdmItem>(items);
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => string.Join(" ", items);

    // Equality of the values themselves: atomics compare with XPath eq, nodes by identity.
    sealed class Grounded(XdmValue value) : GroundedValue
    {
        readonly List<XdmItem> items = value.items;
        public override bool Equals(object obj) => obj is Grounded other && items.Count == other.items.Count
            && items.Zip(other.items).All(p => p.First.Equals(p.Second));
        public override int GetHashCode() => items.Count;
    }
}

// Reset works and Current is null before the first MoveNext, as GetFirst<T> in the callers expects.
sealed class XdmEnumerator<T>(IList<T> items) : IEnumerator<T> where T : class
{
    int index = -1;
    public T Current => index >= 0 && index < items.Count ? items[index] : null;
    object IEnumerator.Current => Current;
    public bool MoveNext() => ++index < items.Count || (index = items.Count) < 0;
    public void Reset() => index = -1;
    public void Dispose() { }
}

public abstract class XdmItem : XdmValue
{
    public virtual string StringValue => null;
    public virtual bool IsAtomic() => false;
}

public class XdmAtomicValue : XdmItem
{
    internal object Raw { get; private init; }

    public XdmAtomicValue(string s) => Raw = s;
    public XdmAtomicValue(bool b) => Raw = b;
    public XdmAtomicValue(decimal d) => Raw = d;
    public XdmAtomicValue(long i) => Raw = new Integer(i);
    public XdmAtomicValue(double d) => Raw = d;
    public XdmAtomicValue(DateTime d) => Raw = new DateValue(false, d);
    public XdmAtomicValue(QName q) => Raw = new QNameValue(q.Prefix ?? "", q.LocalName, q.Uri ?? "", new NameTable());
    XdmAtomicValue() { }
    internal static XdmAtomicValue Wrap(object raw) => new() { Raw = raw };

    // CLR values: xs:integer long, strings and untyped string, QName the API's QName, other types their lexical form.
    public object Value => Raw switch
    {
        Integer or int or long or short or byte or uint or ulong or ushort or sbyte => Convert.ToInt64(Raw),
        float f => (double)f,
        decimal or double or string or bool => Raw,
        UntypedAtomic u => u.Value,
        QNameValue q => new QName(q.Prefix, q.NamespaceUri, q.LocalName),
        _ => XPath2Convert.ToString(Raw)
    };

    public override string StringValue => XPath2Convert.ToString(Raw);
    public override bool IsAtomic() => true;
    public override string ToString() => StringValue;

    public override bool Equals(object obj)
    {
        if (obj is not XdmAtomicValue other) return false;
        try { return CoreFuncs.OperatorEq(Raw, other.Raw) == CoreFuncs.True; }
        catch (XPath2Exception) { return false; }
    }
    public override int GetHashCode() => StringValue.GetHashCode();
}

public class XdmNode : XdmItem
{
    internal XPathNavigator Navigator { get; }

    /// <summary>
    /// The node argument is ignored and Navigator stays null, unlike the library, which wraps the
    /// given node. On such a node, NodeType, NodeName, StringValue and EnumerateAxis throw,
    /// ToString gives an empty string, and Equals matches only another node built the same way.
    /// </summary>
    public XdmNode(NodeInfo node) { }
    internal XdmNode(XPathNavigator navigator) => Navigator = navigator;

    public IEnumerator EnumerateAxis(XdmAxis axis) => EnumerateAxis(axis, null);

    public IEnumerator EnumerateAxis(XdmAxis axis, QName nodeName)
    {
        var kind = axis == XdmAxis.Attribute ? XPathNodeType.Attribute : XPathNodeType.Element;
        bool Matches(XPathNavigator n) => nodeName == null
            || n.NodeType == kind && n.LocalName == nodeName.LocalName && n.NamespaceURI == (nodeName.Uri ?? "");
        var nodes = new List<XdmNode>();
        var nav = Navigator.Clone();
        if (axis == XdmAxis.Descendant)
        {
            foreach (XPathNavigator d in nav.SelectDescendants(XPathNodeType.All, false))
                if (Matches(d)) nodes.Add(new XdmNode(d.Clone()));
        }
        else if (axis == XdmAxis.Attribute ? nav.MoveToFirstAttribute() : nav.MoveToFirstChild())
        {
            do if (Matches(nav)) nodes.Add(new XdmNode(nav.Clone()));
            while (axis == XdmAxis.Attribute ? nav.MoveToNextAttribute() : nav.MoveToNext());
        }
        return new XdmEnumerator<XdmNode>(nodes);
    }

    public XmlNodeType NodeType => Navigator.NodeType switch
    {
        XPathNodeType.Root => XmlNodeType.Document,
        XPathNodeType.Element => XmlNodeType.Element,
        XPathNodeType.Attribute or XPathNodeType.Namespace => XmlNodeType.Attribute,
        XPathNodeType.ProcessingInstruction => XmlNodeType.ProcessingInstruction,
        XPathNodeType.Comment => XmlNodeType.Comment,
        _ => XmlNodeType.Text
    };
    public XmlNodeType NodeKind => NodeType;
    public QName NodeName => Navigator.LocalName.Length == 0 ? null : new QName(Navigator.Prefix, Navigator.NamespaceURI, Navigator.LocalName);
    public string OuterXml => Navigator.OuterXml;
    public override string StringValue => Navigator.Value;
    public override string ToString() => Navigator?.OuterXml ?? "";

    public override bool Equals(object obj) => obj is XdmNode other && (Navigator == null ? other.Navigator == null
        : other.Navigator != null && Navigator.IsSamePosition(other.Navigator));
    public override int GetHashCode() => Navigator?.UnderlyingObject?.GetHashCode() ?? 0;
}

public class XdmEmptySequence : XdmValue
{
    XdmEmptySequence() { }
    public static XdmEmptySequence Instance { get; } = new();
}

/// <summary>
/// Only three axes exist here, and EnumerateAxis reads every axis other than Attribute and
/// Descendant as the child axis. The library's axis enumeration also has parent, ancestor, sibling
/// and further axes.
/// </summary>
public enum XdmAxis { Attribute, Child, Descendant }
