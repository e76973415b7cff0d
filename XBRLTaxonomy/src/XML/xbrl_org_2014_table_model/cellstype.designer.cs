namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xbrl.org/2014/table/model", TypeName="cells.type")]
    public partial class cellstype {
        
        private object[] itemsField;
        
        private XBRLTaxonomy.XML.xbrl_org_2014_table.axistype axisField;

        [System.Xml.Serialization.XmlElementAttribute("cell", typeof(celltype))]
        [System.Xml.Serialization.XmlElementAttribute("cells", typeof(cellstype))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public XBRLTaxonomy.XML.xbrl_org_2014_table.axistype axis {
            get {
                return this.axisField;
            }
            set {
                this.axisField = value;
            }
        }
    }
}
