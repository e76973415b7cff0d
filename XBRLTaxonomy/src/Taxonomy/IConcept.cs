/*
 * Exposes a taxonomy concept through getters: its qualified name and type, abstract flag, period
 * type, typed-domain reference, both extensible-enumeration domain and linkrole pairs, and simple
 * restrictions.
 */
using System.Xml;
using XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema;

namespace XBRLTaxonomy.Taxonomy;

public interface IConcept : IHrefElement
{
    XmlQualifiedName Qname { get; }
    string Name { get; }
    bool Abstract { get; }
    XmlQualifiedName Type { get; }
    XbrlPeriodTypeEnum PeriodType { get; }
    string TypedDomainRef { get; }
    XmlQualifiedName EnumDomain { get; }
    string EnumLinkrole { get; }
    XmlQualifiedName Enum2Domain { get; }
    string Enum2Linkrole { get; }
    string ExtensionListName { get; }
    Dictionary<string, string> SimpleRestrictions { get; }
}
