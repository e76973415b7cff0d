/*
 * Unit aspect made of multiply-by measures, each an expression text that the taxonomy evaluates on
 * every use. Value builds one unit element in the XBRL instance namespace, with a measure child
 * holding the evaluated text for each multiply-by entry. Labels gives the local name of each
 * evaluated measure.
 */
using System.Xml;
using XBRLTaxonomy.Utilities;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectUnit : Aspect
    {

        public List<MultiplyByAspect> MultiplyByAspects { get; } = new List<MultiplyByAspect>();

        private AspectUnit(TaxonomyXBRL taxonomy, aspectsAbstractaspectUnit aut) : base(taxonomy)
        {
            // A missing multiplyBy array leaves the list empty. Value then yields an empty unit
            // element, and Labels falls back to the base empty list.
            if (aut.multiplyBy != null)
            {
                foreach (var mb in aut.multiplyBy)
                {
                    MultiplyByAspects.Add(new MultiplyByAspect(taxonomy, mb));
                }
            }
            if (aut.divideBy != null)
            {
                throw new NotImplementedException("DivideByAspects");
            }
        }

        public override string Name
        {
            get { return "unit"; }
        }

        public override XmlNode[] Value
        {
            get
            {
                var doc = new XmlDocument();
                var unit = doc.CreateNode(XmlNodeType.Element, "unit", "http://www.xbrl.org/2003/instance");
                foreach (var v in MultiplyByAspects)
                {
                    // Measure nodes are created in the same document as the unit element, which
                    // AppendChild requires.
                    unit.AppendChild(v.GetXmlNode(doc));
                }
                return new[] { unit };
            }
        }

        internal override List<string> Labels
        {
            get
            {
                if (MultiplyByAspects.Any())
                {
                    return MultiplyByAspects.Select(a => a.Label).ToList();
                }
                return base.Labels;
            }
        }

        public static AspectUnit Create(TaxonomyXBRL taxonomy, aspectsAbstractaspectUnit aut)
        {
            return new AspectUnit(taxonomy, aut);
        }

    }

    public class MultiplyByAspect
    {
        private readonly TaxonomyXBRL taxonomy;

        public MultiplyByAspect(TaxonomyXBRL taxonomy, aspectsAbstractaspectUnitMultiplyBy multiplyByAspect)
        {
            this.taxonomy = taxonomy;
            Measure = multiplyByAspect.measure;
        }

        internal string Measure { get; private set; }

        public string Label
        {
            get
            {
                // Evaluation runs on every read. A null result gives a null label, which Labels
                // passes through into its list unchanged.
                var value = taxonomy.EvaluateExpression(Measure);
                if (value == null)
                {
                    return null;
                }
                return value.GetLocalName();
            }
        }

        public XmlNode GetXmlNode(XmlDocument d)
        {
            var node = d.CreateNode(XmlNodeType.Element, "measure", "http://www.xbrl.org/2003/instance");
            // The caller supplies the document, so the node can be appended into that document
            // directly.
            var text = d.CreateTextNode(taxonomy.EvaluateExpression(Measure));
            node.AppendChild(text);
            return node;
        }
    }
}
