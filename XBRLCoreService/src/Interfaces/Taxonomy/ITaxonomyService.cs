/*
 * Deletes taxonomies and their caches, either for one taxonomy or for all of them. Returns a
 * TaxonomyDescription for one taxonomy or a list for all loaded ones, and updates or downloads a
 * taxonomy as a stream. Registration takes a hash with either a stream or a string source, or XSD
 * files from a zip archive. GetXsdDirectoriesForDelete maps a taxonomy id and its XSD directories
 * to a list of directories.
 */
using System.IO.Compression;
using XBRLCoreDomain;

namespace XBRLCoreService.Interfaces.Taxonomy
{
    public interface ITaxonomyService
    {
        Task DeleteAsync(string taxonomyId);
        IEnumerable<string> GetXsdDirectoriesForDelete(string taxonomyId, IEnumerable<string> xsdDirectories);
        Task DeleteCacheAsync(string taxonomyId);
        Task DeleteAllCacheAsync();
        Task<TaxonomyDescription> InfoAsync(string taxonomyId);
        Task<IEnumerable<TaxonomyDescription>> LoadedTaxonomiesAsync();
        Task UpdateAsync(Stream taxonomy);
        Task<TaxonomyDescription> RegisterTaxonomyAsync(string taxonomyHash, string taxonomyMinIO);
        Task<TaxonomyDescription> RegisterTaxonomyAsync(string taxonomyHash, Stream taxonomy);
        Task<Stream> DownloadAsync(string taxonomyId);
        Task<object> Register(string taxonomyHash, Stream stream);
        Task<string> RegisterXsdTax(ZipArchive zip);
    }
}
