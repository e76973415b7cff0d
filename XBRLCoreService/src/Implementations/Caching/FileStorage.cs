using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Caching
{
    /// <summary>
    /// Stores objects as Newtonsoft JSON files through IOProvider.IO: the keys give the folder under
    /// StoragePath and the compile-time type T gives the file name, so one folder holds one file per type.
    /// </summary>
    public abstract class FileStorage : IStorage
    {
        protected static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        /// <summary>
        /// Root folder of the storage.
        /// </summary>
        public abstract string StoragePath { get; }

        /// <inheritdoc/>
        public string GetFileNameWithStoredData<T>(params string[] keys) =>
            IOProvider.IO.Combine([StoragePath, .. keys, typeof(T).GetFormattedFullName() + ".json"]);

        /// <inheritdoc/>
        public virtual async Task<T> GetObjectAsync<T>(params string[] keys)
        {
            var path = GetFileNameWithStoredData<T>(keys);
            return await IOProvider.IO.FileExistsAsync(path) ? await ObjectJsonSerializer.DeserializeAsync<T>(path) : default;
        }

        /// <inheritdoc/>
        public async Task<T> FindObjectAsync<T>(string id) =>
            await GetObjectAsync<T>(id)
            ?? throw new BaseException(HttpStatusCode.NotFound, $"Не найден объект {typeof(T).Name} с id={id}");

        /// <inheritdoc/>
        public async IAsyncEnumerable<T> GetObjectsAsync<T>()
        {
            if (!await IOProvider.IO.DirectoryExistsAsync(StoragePath))
                yield break;

            foreach (var directory in await IOProvider.IO.GetDirectoriesAsync(StoragePath))
            {
                var path = IOProvider.IO.Combine(directory, typeof(T).GetFormattedFullName() + ".json");
                if (await IOProvider.IO.FileExistsAsync(path))
                    yield return await ObjectJsonSerializer.DeserializeAsync<T>(path);
            }
        }

        /// <inheritdoc/>
        public virtual async Task SaveObjectAsync<T>(T obj, params string[] keys)
        {
            using var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), leaveOpen: true))
            {
                Serializer.Serialize(writer, obj, typeof(T));
            }
            stream.Position = 0;
            await IOProvider.IO.WriteStreamToFileAsync(GetFileNameWithStoredData<T>(keys), stream, stream.Length);
        }

        /// <inheritdoc/>
        public Task<bool> ObjectExists<T>(string id) => IOProvider.IO.FileExistsAsync(GetFileNameWithStoredData<T>(id));

        /// <summary>
        /// Reads the value of the property the reader stands on.
        /// </summary>
        public T ReadObject<T>(JsonTextReader reader)
        {
            if (reader.TokenType == JsonToken.PropertyName)
                reader.Read();
            return Serializer.Deserialize<T>(reader);
        }
    }
}
