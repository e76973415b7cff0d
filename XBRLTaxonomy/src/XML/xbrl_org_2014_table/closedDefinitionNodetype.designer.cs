namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RelationshipNodeType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConceptRelationshipNodeType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(dimensionRelationshipNodetype))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RuleNodeType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="closedDefinitionNode.type")]
    public partial class closedDefinitionNodetype : DefinitionNodeType {
        private parentChildOrdertype parentChildOrderField;
        
        private bool parentChildOrderFieldSpecified;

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
    }
}
