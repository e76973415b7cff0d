/*
 * Wraps a label resource from either the 2003 linkbase or the 2008 generic label schema. Both
 * public constructors pass the extra attributes to a shared constructor that reads the text and
 * language.
 */
using System.Xml;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;
using XBRLTaxonomy.XML.xbrl_org_2008_label;

namespace XBRLTaxonomy.Taxonomy;

class Label : Resource
{
    internal string Lang { get; set; }
    internal string Text { get; set; }

    internal Label(TaxonomyXBRL taxonomy, resourceType resource, XmlAttribute[] anyAttr) : base(taxonomy, resource)
    {
        // Text is the value of the first content node only; with no content it stays null.
        if (resource.Any != null && resource.Any.Length > 0)
        {
            Text = resource.Any[0].Value;
        }

        if (anyAttr != null)
        {
            foreach (XmlAttribute a in anyAttr)
            {
                // The first attribute whose local name is lang wins, whatever its namespace; with
                // none, Lang stays null.
                if (a.LocalName == "lang")
                {
                    Lang = a.Value;
                    break;
                }
            }
        }
    }

    public Label(TaxonomyXBRL taxonomy, XML.xbrl_org_2008_label.label resource) : this(taxonomy, resource, resource.AnyAttr) { }

    public Label(TaxonomyXBRL taxonomy, XML.www_xbrl_org_2003_linkbase.label resource) : this(taxonomy, resource, resource.AnyAttr) { }
}
