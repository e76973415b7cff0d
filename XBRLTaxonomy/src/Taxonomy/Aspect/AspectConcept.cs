/*
 * Models the concept aspect of a formula. It is built from a deserialized concept aspect whose
 * item is either a qualified name or some other object kept as text. When a qualified name is
 * present, Value yields that name as a single text node. Labels and Documentations then find the
 * concept by that name in the owning taxonomy. Labels returns the concept's Russian standard
 * labels, and Documentations returns its English documentation.
 */
using System.Xml;
using XBRLTaxonomy.Exceptions;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectConcept : Aspect
    {
        public override string Name => "concept";

        public override XmlNode[] Value
        {
            get
            {
                if (Qname != null)
                {
                    // The fresh XmlDocument serves only to create the node, and the returned node
                    // belongs to it. A caller placing the node in another document has to import
                    // it first.
                    var doc = new XmlDocument();
                    return new[] { doc.CreateTextNode(Qname.ToString()) };
                }
                if (QnameExpression != null)
                {
                    throw new NotImplementedException("QnameExpression");
                }
                return null;
            }
        }

        internal override List<string> Documentations
        {
            get
            {

                if (Qname != null)
                {
                    return Taxonomy.GetDocumentationHref(Taxonomy.GetConceptByQname(Qname).Href, "en", "http://www.xbrl.org/2008/role/documentation");
                }
                return base.Documentations;
            }
        }

        internal override List<string> Labels
        {
            get
            {

                if (Qname != null)
                {
                    return Taxonomy.GetConceptLabelByHref(Taxonomy.GetConceptByQname(Qname).Href, "ru", "http://www.xbrl.org/2003/role/label");
                }
                if (QnameExpression != null)
                {
                    throw new NotImplementedException("QnameExpression");
                }
                return base.Labels;
            }
        }

        public XmlQualifiedName Qname { get; private set; }

        internal string QnameExpression { get; private set; }

        /// <summary>
        /// At most one of Qname and QnameExpression is set. An XmlQualifiedName item goes to Qname,
        /// and any other item is stored as its ToString text.
        /// </summary>
        protected AspectConcept(TaxonomyXBRL taxonomy, object item) : base(taxonomy)
        {
            var qname = item as XmlQualifiedName;
            if (qname != null)
            {
                Qname = qname;
                return;
            }
            QnameExpression = item.ToString();
        }

        internal static AspectConcept Create(TaxonomyXBRL taxonomy, aspectsAbstractaspectConcept aspect)
        {
            return new AspectConcept(taxonomy, aspect.Item);
        }
    }
}
