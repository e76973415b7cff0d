using XBRLCoreService.Implementations.IO;

namespace XBRLCoreService.Implementations.Caching
{
    /// <summary>
    /// File storage of taxonomy descriptions (and archives): "taxonomies/{version}" under the base directory.
    /// </summary>
    public class TaxonomyFileStorage : FileStorage
    {
        private string storagePath;

        /// <inheritdoc/>
        public override string StoragePath => storagePath ??= IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "taxonomies");
    }
}
