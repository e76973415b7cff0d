/*
 * Keeps cached files in a "Cache" folder under the application's base directory, building that
 * path on first read and reusing it after.
 */
using XBRLCoreService.Implementations.IO;

namespace XBRLCoreService.Implementations.Caching
{
    public class EntityFileStorage : FileStorage
    {
        private string storagePath;

        /// <inheritdoc/>
        public override string StoragePath
        {
            get
            {
                storagePath ??= IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "Cache");

                return storagePath;
            }
        }
    }
}
