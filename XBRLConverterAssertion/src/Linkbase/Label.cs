/*
 * Represents a label resource. After the Resource constructor runs, it replaces Id with the xlink
 * label and Role with xlink:role, or an empty string, dropping the link-role fallback.
 */
using System.Text.Json.Serialization;
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Linkbase;

public class Label : Resource
{

    internal Label(XElement labelElement, string label, string roleName, ExtendedLink extendedLink) :
        base(labelElement, label, roleName, extendedLink)
    {
        Id = label;
        XNamespace ns = "http://www.w3.org/1999/xlink";
        this.Role = (string)labelElement.Attribute(ns + "role") ?? string.Empty;
    }

}
