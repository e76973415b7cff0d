/*
 * Carries the order of namespace prefixes; a null or omitted argument falls back to the shared
 * default list.
 */
namespace XBRLCoreDomain.XbrlSchema;

public readonly struct XbrlConfig
{
    public static readonly string[] DefaultNamespaceOrder = new[]
    {
        "xsi",
        "link",
        "xlink",
        "iso4217",
        "xbrldi",
        "mem-int",
        "npf-dic",
        "nfo-dic",
        "dim-int",
        "srki-dic",
        "xbrli"
    };

    public string[] NamespaceOrder { get; }

    public XbrlConfig(string[] namespaceOrder = null)
    {
        // A default(XbrlConfig) skips this constructor, so its NamespaceOrder stays null.
        NamespaceOrder = namespaceOrder ?? DefaultNamespaceOrder;
    }
}
