namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="dimensionRelationshipNode.type")]
    [System.Xml.Serialization.XmlRootAttribute("dimensionRelationshipNode", Namespace="http://xbrl.org/2014/table", IsNullable=false)]
    public partial class dimensionRelationshipNodetype : RelationshipNodeType {
        
        private object[] relationshipItemsField;
        
        private string linkroleItemField;
        
        private LinkroleItemChoiceType linkroleItemElementNameField;
        
        private System.Xml.XmlQualifiedName dimensionField;
        
        private object formulaAxisItemField;
        
        private string generationsItemField;
        
        private GenerationsItemChoiceType generationsItemElementNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("relationshipSource", typeof(System.Xml.XmlQualifiedName))]
        [System.Xml.Serialization.XmlElementAttribute("relationshipSourceExpression", typeof(string))]
        public object[] RelationshipSourceItems {
            get {
                return this.relationshipItemsField;
            }
            set {
                this.relationshipItemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("linkrole", typeof(string), DataType="anyURI")]
        [System.Xml.Serialization.XmlElementAttribute("linkroleExpression", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("LinkroleItemElementName")]
        public string LinkroleItem {
            get {
                return this.linkroleItemField;
            }
            set {
                this.linkroleItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LinkroleItemChoiceType LinkroleItemElementName {
            get {
                return this.linkroleItemElementNameField;
            }
            set {
                this.linkroleItemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("dimension")]
        public System.Xml.XmlQualifiedName Dimension {
            get {
                return this.dimensionField;
            }
            set {
                this.dimensionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("formulaAxis", typeof(DimensionRelationshipFormulaAxisType))]
        [System.Xml.Serialization.XmlElementAttribute("formulaAxisExpression", typeof(string))]
        public object FormulaAxisItem {
            get {
                return this.formulaAxisItemField;
            }
            set {
                this.formulaAxisItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("generations", typeof(string), DataType="nonNegativeInteger")]
        [System.Xml.Serialization.XmlElementAttribute("generationsExpression", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("GenerationsItemElementName")]
        public string GenerationsItem {
            get {
                return this.generationsItemField;
            }
            set {
                this.generationsItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GenerationsItemChoiceType GenerationsItemElementName {
            get {
                return this.generationsItemElementNameField;
            }
            set {
                this.generationsItemElementNameField = value;
            }
        }
    }
}
