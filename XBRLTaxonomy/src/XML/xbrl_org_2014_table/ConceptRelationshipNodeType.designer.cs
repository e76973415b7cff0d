namespace XBRLTaxonomy.XML.xbrl_org_2014_table {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table", TypeName="conceptRelationshipNode.type")]
    [System.Xml.Serialization.XmlRootAttribute("conceptRelationshipNode", Namespace="http://xbrl.org/2014/table", IsNullable=false)]
    public partial class ConceptRelationshipNodeType : RelationshipNodeType {
        
        private object[] relationshipSourceItemsField;
        
        private string linkroleItemField;
        
        private LinkroleItemChoiceType linkroleItemElementNameField;
        
        private string arcroleItemField;
        
        private ArcroleItemChoiceType arcroleItemElementNameField;
        
        private object formulaAxisItemField;
        
        private string generationsItemField;
        
        private GenerationsItemChoiceType generationsItemElementNameField;
        
        private object linknameItemField;
        
        private object arcnameItemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("relationshipSource", typeof(System.Xml.XmlQualifiedName))]
        [System.Xml.Serialization.XmlElementAttribute("relationshipSourceExpression", typeof(string))]
        public object[] RelationshipSourceItems {
            get {
                return this.relationshipSourceItemsField;
            }
            set {
                this.relationshipSourceItemsField = value;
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
        [System.Xml.Serialization.XmlElementAttribute("arcrole", typeof(string), DataType="anyURI")]
        [System.Xml.Serialization.XmlElementAttribute("arcroleExpression", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ArcroleItemElementName")]
        public string ArcroleItem {
            get {
                return this.arcroleItemField;
            }
            set {
                this.arcroleItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ArcroleItemChoiceType ArcroleItemElementName {
            get {
                return this.arcroleItemElementNameField;
            }
            set {
                this.arcroleItemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("formulaAxis", typeof(ConceptRelationshipFormulaAxisType))]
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("linkname", typeof(System.Xml.XmlQualifiedName))]
        [System.Xml.Serialization.XmlElementAttribute("linknameExpression", typeof(string))]
        public object LinknameItem {
            get {
                return this.linknameItemField;
            }
            set {
                this.linknameItemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("arcname", typeof(System.Xml.XmlQualifiedName))]
        [System.Xml.Serialization.XmlElementAttribute("arcnameExpression", typeof(string))]
        public object ArcnameItem {
            get {
                return this.arcnameItemField;
            }
            set {
                this.arcnameItemField = value;
            }
        }
    }
}
