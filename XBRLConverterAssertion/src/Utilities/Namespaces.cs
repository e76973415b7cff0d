namespace XBRLConverter.Assertion.Utilities;

/// <summary>
/// XBRL namespace URIs used by the xfi functions; the same values as Constants.XBRLI and LINK.
/// </summary>
public static class Namespaces
{
    public const string XbrlFunctionInstanceNamespace = "http://www.xbrl.org/2008/function/instance";
    public const string XbrlInstanceNamespace = Constants.XBRLI;
    public const string XbrlLinkNameSpace = Constants.LINK;
}
