/*
 * Wraps an XLink locator, keeping its label and, on first read, resolving its href to an absolute
 * local path plus fragment, then caching it.
 */
using System.Web;
using XBRLTaxonomy.XML.www_w3_org_1999_xlink;

namespace XBRLTaxonomy.Taxonomy;

public class Locator : GenericElement, ILabeledElement, IHrefElement
{
    public Locator(TaxonomyXBRL taxonomy, locatorType locator) : base(taxonomy, locator)
    {
        hrefFromLink = locator.href;
        Label = locator.label;
    }

    private string href;
    private readonly string hrefFromLink;

    public string Href
    {
        get
        {
            if (href == null)
            {
                // The href is URL-decoded and then split on #. An href like #c1 has no file part
                // and points into the locator's own file.
                var ss = HttpUtility.UrlDecode(hrefFromLink).Split('#');
                var tf = this.GetParentOfType<TaxonomyFile>();

                if (string.IsNullOrEmpty(ss[0]))
                {
                    href = tf.FullName + "#" + ss[1];
                }
                else
                {
                    var curDir = Taxonomy.TaxonomyReader.CurrentDirectory;
                    try
                    {
                        // A fallback made of the file's own path plus the fragment is set first.
                        // If resolving the external path throws, the catch keeps that value and
                        // finally still restores the shared CurrentDirectory.
                        href = tf.FullName + "#" + ss[1];
                        Taxonomy.TaxonomyReader.CurrentDirectory = tf.DirectoryName;
                        href = Taxonomy.TaxonomyReader.GetFullPath(Taxonomy.TaxonomyReader.AddressChanger.ChangeHttpAddressesToLocal(ss[0])) + "#" + ss[1];
                        href = href.Replace('/', Path.DirectorySeparatorChar);
                    }
                    catch
                    {
                        // href is correct even in this case
                    }
                    finally
                    {
                        Taxonomy.TaxonomyReader.CurrentDirectory = curDir;
                    }
                }

            }
            return href;
        }
    }

    public string Label { get; private set; }
}
