namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(closedDefinitionNodetype))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AspectNodeType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RuleNodeType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RelationshipNodeType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(dimensionRelationshipNodetype))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConceptRelationshipNodeType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="definitionNode.type")]
    public partial class DefinitionNodeType : XBRLTaxonomy.XML.www_xbrl_org_2003_XLink.resourceType {
        
        private string tagSelectorField;

        private System.Xml.XmlAttribute[] anyAttrField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string tagSelector {
            get {
                return this.tagSelectorField;
            }
            set {
                this.tagSelectorField = value;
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
