namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="aspectNode.type")]
    [System.Xml.Serialization.XmlRootAttribute("aspectNode", Namespace="http://xbrl.org/2014/table", IsNullable=false)]
    public partial class AspectNodeType : DefinitionNodeType {
        private object aspectItemField;
        private AspectItemChoiceType aspectItemElementNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("conceptAspect", typeof(simpleAspectSpectype))]
        [System.Xml.Serialization.XmlElementAttribute("dimensionAspect", typeof(dimensionAspectSpectype))]
        [System.Xml.Serialization.XmlElementAttribute("entityIdentifierAspect", typeof(simpleAspectSpectype))]
        [System.Xml.Serialization.XmlElementAttribute("periodAspect", typeof(simpleAspectSpectype))]
        [System.Xml.Serialization.XmlElementAttribute("unitAspect", typeof(simpleAspectSpectype))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("AspectItemElementName")]
        public object AspectItem {
            get {
                return this.aspectItemField;
            }
            set {
                this.aspectItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public AspectItemChoiceType AspectItemElementName {
            get {
                return this.aspectItemElementNameField;
            }
            set {
                this.aspectItemElementNameField = value;
            }
        }
    }
}
