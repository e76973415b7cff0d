/*
 * Represents an XBRL loc element: the constructor copies its xlink href, label, title and role
 * attributes and splits the href into a document part and a fragment identifier.
 */
using System.Text.Json.Serialization;
using System.Web;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Linkbase;

public class Locator : ExtendedLinkElement
{
    public string Href { get; private set; }
    public string HrefDocumentUri { get; private set; }
    public string HrefResourceId { get; private set; }

    public LinkedList<Arc> OutArcs { get; set; } = new();
    public LinkedList<Arc> InArcs { get; set; } = new();

    /// <summary>
    /// Only attributes in the xlink namespace are read; Id is never set for locators.
    /// </summary>
    internal Locator(XElement locatorElement)
    {
        foreach (var a in locatorElement.Attributes())
        {
            if (a.Name.NamespaceName.Equals("http://www.w3.org/1999/xlink"))
            {
                if (a.Name.LocalName.Equals("href"))
                {
                    Href = a.Value;
                    ParseHref();
                }
                else if (a.Name.LocalName.Equals("label"))
                {
                    Label = a.Value;
                }
                else if (a.Name.LocalName.Equals("title"))
                {
                    Title = a.Value;
                }
                else if (a.Name.LocalName.Equals("role"))
                {
                    Role = a.Value;
                }
            }
        }
    }

    /// <summary>
    /// The href is URL-decoded and split on '#': schema.xsd#c1 gives HrefDocumentUri schema.xsd and
    /// HrefResourceId c1. With no '#' the resource id stays null, and any text after a second '#'
    /// is dropped.
    /// </summary>
    private void ParseHref()
    {
        var uriSplit = HttpUtility.UrlDecode(Href)
            .Split(new char[] { '#' });

        HrefDocumentUri = uriSplit[0];

        if (uriSplit.Length > 1)
        {
            HrefResourceId = uriSplit[1];
        }
    }

    /// <summary>
    /// Combines document URI, fragment and label with the multiply-by-31 pattern; unchecked lets
    /// the arithmetic wrap on overflow instead of throwing, and null URI parts contribute 0.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int result = 1;
            result = result * 31 + (HrefDocumentUri != null ? HrefDocumentUri.GetHashCode() : 0);
            result = result * 31 + (HrefResourceId != null ? HrefResourceId.GetHashCode() : 0);
            result = result * 31 + Label.GetHashCode();
            return result;
        }
    }
}
