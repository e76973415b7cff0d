/*
 * Maps schema URLs to local files in a version-specific folder under the application's
 * "taxonomies" directory.
 */
using System.IO;

using XBRLCoreService.Helpers;

using XBRLTaxonomy.Environment;

namespace XBRLCoreService.EnvironmentRuntime;

public class TaxonomyAddress : AddressChanger
{
    public override string TaxonomyPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", TaxonomyVersion);

    public override string TaxonomyVersion { protected get; set; }

    public override string ChangeHttpAddressesToLocal(string xsdPath)
    {
        if (xsdPath.StartsWith("http"))
        {
            xsdPath = xsdPath.Replace("http://", TaxonomyPath + Path.DirectorySeparatorChar);
        }

        return xsdPath;
    }
}
