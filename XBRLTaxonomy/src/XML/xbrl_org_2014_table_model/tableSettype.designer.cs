namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table/model", TypeName="tableSet.type")]
    public partial class tableSettype {
        
        private labeltype[] labelField;
        
        private tabletype[] tableField;
        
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
        [System.Xml.Serialization.XmlElementAttribute("table")]
        public tabletype[] table {
            get {
                return this.tableField;
            }
            set {
                this.tableField = value;
            }
        }
    }
}
