using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        any,
        
        /// <remarks/>
        choice,
        
        /// <remarks/>
        element,
        
        /// <remarks/>
        group,
        
        /// <remarks/>
        sequence,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType2 {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        anyAttribute,
        
        /// <remarks/>
        attribute,
        
        /// <remarks/>
        attributeGroup,
        
        /// <remarks/>
        choice,
        
        /// <remarks/>
        complexContent,
        
        /// <remarks/>
        group,
        
        /// <remarks/>
        sequence,
        
        /// <remarks/>
        simpleContent,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType1 {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        choice,
        
        /// <remarks/>
        enumeration,
        
        /// <remarks/>
        fractionDigits,
        
        /// <remarks/>
        group,
        
        /// <remarks/>
        length,
        
        /// <remarks/>
        maxExclusive,
        
        /// <remarks/>
        maxInclusive,
        
        /// <remarks/>
        maxLength,
        
        /// <remarks/>
        minExclusive,
        
        /// <remarks/>
        minInclusive,
        
        /// <remarks/>
        minLength,
        
        /// <remarks/>
        pattern,
        
        /// <remarks/>
        sequence,
        
        /// <remarks/>
        simpleType,
        
        /// <remarks/>
        totalDigits,
        
        /// <remarks/>
        whiteSpace,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum attributeUse {
        
        /// <remarks/>
        prohibited,
        
        /// <remarks/>
        optional,
        
        /// <remarks/>
        required,
    }
    
    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum formChoice {
        
        /// <remarks/>
        qualified,
        
        /// <remarks/>
        unqualified,
    }

    /// <remarks/>
    [SerializableAttribute()]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum wildcardProcessContents {
        
        /// <remarks/>
        skip,
        
        /// <remarks/>
        lax,
        
        /// <remarks/>
        strict,
    }
}
