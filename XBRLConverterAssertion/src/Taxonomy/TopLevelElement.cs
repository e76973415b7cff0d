using System;
using System.Xml;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace XBRLConverter.Assertion.Taxonomy
{
    // The part of the XML Schema object model that Concept reads. It has the XML shape of
    // XBRLTaxonomy's www_w3_org_2001_XMLSchema classes, which XBRLCoreService converts into these by an
    // XmlSerializer round trip.

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class topLevelElement
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string id;
        [XmlAttribute] public XmlQualifiedName type;
        [XmlAttribute] public XmlQualifiedName substitutionGroup;

        /// <summary>
        /// xbrli:periodType; null when the attribute is absent.
        /// </summary>
        [XmlIgnore] public XbrlPeriodTypeEnum? periodType;

        [XmlAttribute("periodType", Namespace = "http://www.xbrl.org/2003/instance")]
        public string periodTypeText
        {
            get => periodType?.ToString();
            set => periodType = Enum.TryParse(value, out XbrlPeriodTypeEnum p) ? p : null;
        }

        [XmlElement("complexType", typeof(localComplexType))]
        [XmlElement("simpleType", typeof(localSimpleType))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class localComplexType
    {
        [XmlElement("simpleContent", typeof(simpleContent))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName;
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class simpleContent
    {
        [XmlElement("restriction", typeof(restrictionType))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class restrictionType
    {
        [XmlAttribute] public XmlQualifiedName @base;
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class localSimpleType
    {
        [XmlElement("restriction", typeof(restriction))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class restriction
    {
        [XmlAttribute] public XmlQualifiedName @base;
    }
}
