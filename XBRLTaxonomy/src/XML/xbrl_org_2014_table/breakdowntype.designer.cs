namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="breakdown.type")]
    [System.Xml.Serialization.XmlRootAttribute("breakdown", Namespace="http://xbrl.org/2014/table", IsNullable=false)]
    public partial class breakdowntype : XBRLTaxonomy.XML.www_xbrl_org_2003_XLink.resourceType {
        
        private parentChildOrdertype parentChildOrderField;
        
        private bool parentChildOrderFieldSpecified;

        private System.Xml.XmlAttribute[] anyAttrField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public parentChildOrdertype parentChildOrder {
            get {
                return this.parentChildOrderField;
            }
            set {
                this.parentChildOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool parentChildOrderSpecified {
            get {
                return this.parentChildOrderFieldSpecified;
            }
            set {
                this.parentChildOrderFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
}
