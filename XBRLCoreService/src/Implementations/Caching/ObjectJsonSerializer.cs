/*
 * Reads a stored JSON file through IOProvider and deserializes it with a new default Newtonsoft
 * serializer. Disposing the reader closes the StreamReader and the file stream with it.
 */
using Newtonsoft.Json;
using XBRLCoreService.Implementations.IO;

namespace XBRLCoreService.Implementations.Caching
{
    /// <summary>
    /// Newtonsoft-десериализация файла хранилища
    /// </summary>
    public static class ObjectJsonSerializer
    {
        public static async Task<T> DeserializeAsync<T>(string filePath)
        {
            using var stream = await IOProvider.IO.ReadAsync(filePath);
            using var reader = new JsonTextReader(new StreamReader(stream));
            return JsonSerializer.CreateDefault().Deserialize<T>(reader);
        }
    }
}
