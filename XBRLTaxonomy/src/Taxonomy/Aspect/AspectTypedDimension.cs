/*
 * Models a typed dimension aspect from a formula typedDimension element and records which of its
 * three forms it carries. The constructor picks the form from the element's item, and Value,
 * Labels and Documentations then read that stored state. Labels and Documentations find the
 * dimension concept by QName and fetch its Russian labels or English documentation, falling back
 * to the base class when no dimension is set.
 */
using System.Xml;
using XBRLTaxonomy.Exceptions;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    /// <summary>
    /// Typed dimension aspect: Omit, a literal XML value, or an XPath value; only the literal form
    /// produces Value.
    /// </summary>
    public class AspectTypedDimension : AspectDimension
    {
        internal bool Omit { get; private set; }
        internal XmlElement XmlElementValue { get; private set; }
        internal string Xpath { get; private set; }

        public override XmlNode[] Value
        {
            get
            {
                // Omit is checked first, so an omitted dimension yields null even if other fields
                // were populated.
                if (Omit)
                {
                    return null;
                }
                if (XmlElementValue != null)
                {
                    // The literal element is returned as a one-element array.
                    return new[] { XmlElementValue };
                }
                if (Xpath != null && !Xpath.Equals(string.Empty))
                {
                    throw new NotImplementedException("SMAspectExplicitDimension QnameExpression");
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
                    // Looks up the dimension concept's href and returns its English texts under
                    // the standard documentation role.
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
                    // Uses the Russian standard label role; these labels are returned unchanged
                    // when there is no literal value.
                    var labelsDimension = Taxonomy.GetConceptLabelByHref(Taxonomy.GetConceptByQname(Dimension).Href, "ru", "http://www.xbrl.org/2003/role/label");

                    // Appends the literal value's first child text to each dimension label; the
                    // XPath form keeps the dimension labels alone.
                    if (XmlElementValue != null)
                    {
                        var labels = new List<string>();
                        foreach (var l in labelsDimension)
                        {
                            // For example, label "Region" and a value element whose first child is
                            // the text "North" give "Region - North".
                            labels.Add(l + " - " + XmlElementValue.FirstChild.Value);
                        }

                        labelsDimension = labels;
                    }

                    return labelsDimension;
                }

                return base.Labels;
            }
        }

        protected AspectTypedDimension(TaxonomyXBRL taxonomy, typedDimension aspect) : base(
            taxonomy,
            aspect)
        {
            // Any other item type leaves Omit false with no value set, so Value returns null.
            switch (aspect.Item)
            {
                case typedDimensionOmit:
                    Omit = true;
                    break;
                case XmlElement xmlElement:
                    Omit = false;
                    XmlElementValue = xmlElement;
                    break;
                // A string item is kept as the XPath form.
                case string stringXpathValue:
                    Omit = false;
                    Xpath = stringXpathValue;
                    break;
            }
        }

        /// <summary>
        /// Factory entry point, since the constructor is protected.
        /// </summary>
        internal static AspectTypedDimension Create(TaxonomyXBRL taxonomy, typedDimension aspect)
        {
            return new AspectTypedDimension(taxonomy, aspect);
        }
    }
}
