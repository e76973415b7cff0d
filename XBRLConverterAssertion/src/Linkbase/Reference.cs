/*
 * Represents a reference resource. After the Resource constructor runs, it replaces Id with the
 * xlink label and Role with xlink:role, or an empty string when absent, dropping the link-role
 * fallback.
 */
using System.Text.Json.Serialization;
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Linkbase;

public class Reference : Resource
{

    internal Reference(XElement referenceElement, string label, string roleName, ExtendedLink extendedLink) : base(referenceElement, label, roleName, extendedLink)
    {
        Id = label;
        XNamespace ns = "http://www.w3.org/1999/xlink";
        this.Role = (string)referenceElement.Attribute(ns + "role") ?? String.Empty;
    }

}
