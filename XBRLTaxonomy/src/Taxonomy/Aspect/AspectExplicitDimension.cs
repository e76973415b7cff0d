/*
 * Explicit dimension aspect that either marks the dimension as omitted or names one member. Value
 * yields the member name as a text node, and null when the dimension is omitted or no member is
 * set. Labels combine the dimension's Russian labels with the member's first label. Documentations
 * gives the dimension's English documentation.
 */
using System.Xml;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectExplicitDimension : AspectDimension
    {
        /// <summary>
        /// Omit and QName are exclusive: both constructors leave QName null whenever Omit is true.
        /// </summary>
        internal bool Omit { get; private set; }
        internal XmlQualifiedName QName { get; private set; }

        public override XmlNode[] Value
        {
            get
            {
                if (Omit)
                {
                    return null;
                }
                if (QName != null)
                {
                    var doc = new XmlDocument();
                    return new[] { doc.CreateTextNode(QName.ToString()) };
                }
                return null;
            }
        }

        internal override List<string> Documentations
        {
            get
            {
                if (Dimension != null)
                {
                    return Taxonomy.GetDocumentationHref(Taxonomy.GetConceptByQname(Dimension).Href, "en", "http://www.xbrl.org/2008/role/documentation");
                }
                return base.Documentations;
            }
        }

        internal override List<string> Labels
        {
            get
            {
                if (Dimension != null)
                {
                    var labelsDimension = Taxonomy.GetConceptLabelByHref(Taxonomy.GetConceptByQname(Dimension).Href, "ru", "http://www.xbrl.org/2003/role/label");

                    if (!Omit)
                    {
                        var labelsMembers = new List<string>();
                        if (QName != null && !QName.Equals(string.Empty))
                        {

                            var labelsMember = Taxonomy.GetConceptLabelByHref(Taxonomy.GetConceptByQname(QName).Href, "ru", "http://www.xbrl.org/2003/role/label");
                            // Only the member's first label is used, and it is joined to every
                            // dimension label. For dimension labels "Region" and "Area" and member
                            // label "North", the result is "Region - North" and "Area - North". A
                            // member with no labels leaves the plain dimension labels in place.
                            if (labelsMember.Count > 0)
                            {
                                foreach (var l in labelsDimension)
                                {
                                    labelsMembers.Add(l + " - " + labelsMember[0]);
                                }

                                labelsDimension = labelsMembers;
                            }
                        }
                    }

                    return labelsDimension;
                }

                return base.Labels;
            }
        }

        protected AspectExplicitDimension(TaxonomyXBRL taxonomy, explicitDimension aspect) : base(
                taxonomy,
                aspect)
        {
            // An omit item ends construction here, leaving QName null.
            if (aspect.Item is explicitDimensionOmit)
            {
                Omit = true;
                return;
            }
            // Only a qnamemodel wrapping an XmlQualifiedName sets the member. Any other item
            // leaves Omit false and QName null, so Value returns null and Labels returns only the
            // dimension labels.
            if (aspect.Item is qnamemodel item && item.Item is XmlQualifiedName qname)
            {
                QName = qname;
            }
        }

        public AspectExplicitDimension(
            TaxonomyXBRL taxonomy,
            XmlQualifiedName dimension,
            XmlQualifiedName qname,
            bool omit = false) : base(taxonomy, dimension)
        {
            Omit = omit;
            if (!omit)
                QName = qname;
        }

        internal static AspectExplicitDimension Create(TaxonomyXBRL taxonomy, explicitDimension aspect)
        {
            return new AspectExplicitDimension(taxonomy, aspect);
        }
    }
}
