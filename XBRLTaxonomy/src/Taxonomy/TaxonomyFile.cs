/*
 * Represents one taxonomy file as an element with no source node. It stores the bare file name and
 * a directory resolved through the taxonomy's reader, and rejoins them with that same reader
 * whenever FullName is read.
 */
using System.IO;

namespace XBRLTaxonomy.Taxonomy
{
    internal class TaxonomyFile : GenericElement
    {
        internal TaxonomyFile(TaxonomyXBRL taxonomy, string fileName)
            : base(taxonomy, null)
        {
            FileName = Path.GetFileName(fileName);
            DirectoryName = this.Taxonomy.TaxonomyReader.GetDirectoryName(fileName);
        }

        internal string FileName { get; set; }
        internal string DirectoryName { get; set; }

        internal string FullName
        {
            get
            {
                return Taxonomy.TaxonomyReader.Combine(DirectoryName, FileName);
            }
        }
    }
}
