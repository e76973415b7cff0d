namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table/model", TypeName="header.type")]
    public partial class headertype {
        
        private headerCelltype[] headerCellField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("cell", typeof(headerCelltype), IsNullable=false)]
        public headerCelltype[] cell {
            get {
                return this.headerCellField;
            }
            set {
                this.headerCellField = value;
            }
        }
    }
}
