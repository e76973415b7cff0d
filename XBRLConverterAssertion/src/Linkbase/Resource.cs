/*
 * Base for every resource in an extended link. It keeps the source XElement and the owning
 * ExtendedLink. Id comes from the id attribute, or an empty string. Role comes from the role
 * attribute, or else from the role passed in. Both attributes are matched by local name in any
 * namespace, and subclasses may overwrite Id and Role afterwards.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Linkbase;

public class Resource : ExtendedLinkElement
{
    public XElement ResourceXElement { get; set; }
    public ExtendedLink ExtendedLinkParent { get; set; }

    public Resource(XElement element, string label, string roleName, ExtendedLink extendedLink) : base(label)
    {
        ExtendedLinkParent = extendedLink;
        ResourceXElement = element;
        LocalName = element.Name.LocalName;
        var idAttribute = element.HasAttributes? element.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("id")): null;
        var roleAttribute = element.HasAttributes? element.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("role")): null ;
        
        Id = idAttribute != null ? idAttribute.Value : ""; 
        Role = roleAttribute != null ? roleAttribute.Value : roleName;
    }
}
