namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table/model", TypeName="group.type")]
    public partial class grouptype {
        
        private labeltype[] labelField;
        
        private headertype[] headerField;
        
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
        [System.Xml.Serialization.XmlElementAttribute("header", typeof(headertype), IsNullable=false)]
        public headertype[] header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
    }
}
