/*
 * Wraps the entity identifier value of a formula aspect and exposes it as one text node under the
 * name "entityIdentifier". Its labels and documentation fall back to the base empty lists.
 */
using System.Xml;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectEntityIdentifier : Aspect
    {
        public AspectEntityIdentifier(TaxonomyXBRL taxonomy, string value) : base(taxonomy)
        {
            EntityIdentifierValue = value;
        }

        public override string Name => "entityIdentifier";

        public override XmlNode[] Value
        {
            get
            {
                // Each read builds a new document and a new text node, so repeated reads return
                // distinct nodes.
                var doc = new XmlDocument();
                return new[] { doc.CreateTextNode(EntityIdentifierValue) };
            }
        }

        public string EntityIdentifierValue { get; private set; }

        public static AspectEntityIdentifier Create(TaxonomyXBRL taxonomy, aspectsAbstractaspectEntityIdentifier aspect)
        {
            return new AspectEntityIdentifier(taxonomy, aspect.value);
        }
    }
}
