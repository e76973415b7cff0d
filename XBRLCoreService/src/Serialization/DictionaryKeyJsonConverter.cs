/*
 * Writes a concurrent dictionary keyed by DictionaryKey as a JSON array of Key/Value entries
 * rather than as a JSON object. Reading is not supported: Read always throws
 * NotSupportedException.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using XBRLCoreDomain;
using XBRLTaxonomy.Utilities.Models;

namespace XBRLCoreService.Serialization
{
    public class DictionaryKeyJsonConverter : JsonConverter<ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>>
    {
        public override ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            throw new System.NotSupportedException();
        }

        public override void Write(Utf8JsonWriter writer, ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> value, JsonSerializerOptions options)
        {
            // ToArray takes a snapshot of the concurrent dictionary. The array is serialized with
            // default options, not the ones passed in, and is written verbatim as this value.
            var array = value.ToArray();
            var json = JsonSerializer.Serialize(array);
            writer.WriteRawValue(json);
        }
    }
}
