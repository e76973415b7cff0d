/*
 * Copies the link role, arc role and axis from a parsed membermodel element into read-only
 * properties, converting the axis to MemberModelAxis by a plain enum cast.
 */
using System.Xml;

using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;


namespace XBRLTaxonomy.Taxonomy.Filters
{
    public class MemberModel
    {
        public XmlQualifiedName Qname { get; private set; }
        public string Linkrole { get; private set; }
        public string ArcRole { get; private set; }
        public MemberModelAxis Axis { get; private set; }

        public MemberModel(membermodel model)
        {
            Linkrole = model.linkrole;
            ArcRole = model.arcrole;
            Axis = (MemberModelAxis)model.axis;
            // Qname is set only when the choice is qname and the item really is an
            // XmlQualifiedName; otherwise it stays null.
            if (model.ItemElementName == ItemChoiceType.qname)
            {
                if (model.Item is XmlQualifiedName qname)
                {
                    Qname = qname;
                }
            }
        }
    }
}
