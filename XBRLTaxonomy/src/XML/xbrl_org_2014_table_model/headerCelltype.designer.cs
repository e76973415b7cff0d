namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table/model", TypeName="headerCell.type")]
    public partial class headerCelltype {
        
        private labeltype[] labelField;
        
        private constrainttype[] constraintField;

        private string spanField;
        
        private bool rollupField;
        
        private bool emptyNodeField;
        
        private string tagSelectorField;
        
        private string childNodeOpenAspectNameField;
        
        private string nodeOpenAspectNameField;
        
        private string idOpenAspectNodeField;
        
        private bool forDataEntryField;
        
        public headerCelltype() {
            this.spanField = "1";
            this.rollupField = false;
            this.tagSelectorField = null;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("label")]
        public labeltype[] label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("constraint")]
        public constrainttype[] constraint {
            get {
                return this.constraintField;
            }
            set {
                this.constraintField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="span", DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string span {
            get {
                return this.spanField;
            }
            set {
                this.spanField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="rollup", DataType="boolean")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool rollup {
            get {
                return this.rollupField;
            }
            set {
                this.rollupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="emptyNode", DataType="boolean")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool emptyNode {
            get {
                return this.emptyNodeField;
            }
            set {
                this.emptyNodeField = value;
            }
        }
        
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
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="childNodeOpenAspectName", DataType="string")]
        public string childNodeOpenAspectName {
            get {
                return this.childNodeOpenAspectNameField;
            }
            set {
                this.childNodeOpenAspectNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="nodeOpenAspectName", DataType="string")]
        public string nodeOpenAspectName {
            get {
                return this.nodeOpenAspectNameField;
            }
            set {
                this.nodeOpenAspectNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="idOpenAspectNode", DataType="string")]
        public string idOpenAspectNode {
            get {
                return this.idOpenAspectNodeField;
            }
            set {
                this.idOpenAspectNodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="forDataEntry", DataType="boolean")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool forDataEntry {
            get {
                return this.forDataEntryField;
            }
            set {
                this.forDataEntryField = value;
            }
        }
    }
}
