/*
 * Wraps an XLink resource by copying its id, role and label. It also builds an href on first
 * request from the enclosing taxonomy file's full name and the id.
 */
using System.IO;

namespace XBRLTaxonomy.Taxonomy
{
    public class Resource : GenericElement, ILabeledElement
    {
        private string href;
        public Resource(TaxonomyXBRL taxonomy, XML.www_xbrl_org_2003_XLink.resourceType resource) : base(taxonomy, resource)
        {
            Id = resource.id;
            Role = resource.role;
            Label = resource.label;
        }
        public string Id { get; private set; }
        public string Role { get; private set; }
        public string Label { get; private set; }

        public string Href {
            get {
                // The href is computed once and cached. For example, file a/b.xml with Id x gives
                // a/b.xml#x, and then each slash is swapped for the platform directory separator.
                if (href == null)
                {
                    href = GetParentOfType<TaxonomyFile>().FullName + "#" + Id;

                    href = href.Replace('/', Path.DirectorySeparatorChar);
                }

                return href;
            }
        }
    }
}
