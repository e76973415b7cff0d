/*
 * Exposes the key/value pairs stored under a "Datas" JSON array in a file as a read-only
 * dictionary, without loading them into memory. Every member, including lookups, Count, Keys and
 * Values, goes through EnumeratePairs, which opens the file and streams it from the start each
 * time. Each operation therefore costs a full or partial file read and reflects the file's
 * contents at that moment.
 */
using Newtonsoft.Json;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreDomain.Report;

public class StreamedDataDictionary:IReadOnlyDictionary<UniData,CellValue>
{
    private readonly string _filePath;

    public StreamedDataDictionary(string filePath) {
        _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
    }

    public IEnumerator<KeyValuePair<UniData,CellValue>> GetEnumerator() {
        return EnumeratePairs().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    /// <summary>
    /// Linear scan using UniData.Equals. Returning early disposes the iterator, which closes the
    /// file.
    /// </summary>
    public bool ContainsKey(UniData key) {
        foreach(var item in EnumeratePairs()) {
            if(item.Key.Equals(key)) {
                return true;
            }
        }

        return false;
    }

    public bool TryGetValue(UniData key,out CellValue value) {

        foreach(var item in EnumeratePairs()) {
            if(item.Key.Equals(key)) {
                value=item.Value;
                return true;
            }
        }

        // Missing key: value is null and false is returned. The indexer below turns this case into
        // KeyNotFoundException.
        value=null;
        return false;
    }

    public CellValue this[UniData key] {
        get {
            if(TryGetValue(key,out var value)) {
                return value;
            }
            throw new KeyNotFoundException();
        }
    }

    /// <summary>
    /// Each call of the delegate starts a new read of the file, so keys and values are never
    /// cached.
    /// </summary>
    public IEnumerable<UniData> Keys => new DelegatingCollection<UniData>(() => EnumeratePairs().Select(kv => kv.Key));

    public IEnumerable<CellValue> Values => new DelegatingCollection<CellValue>(() => EnumeratePairs().Select(kv => kv.Value));

    /// <summary>
    /// Counts by reading the whole array, which deserializes every entry just to count it.
    /// </summary>
    public int Count {
        get {
            int count = 0;
            foreach(var _ in EnumeratePairs()) {
                count++;
            }
            return count;
        }
    }


    private IEnumerable<KeyValuePair<UniData,CellValue>> EnumeratePairs() {
        // The using declarations inside the iterator keep the file open until enumeration ends or
        // the enumerator is disposed. FileShare.Read lets other readers open the file meanwhile.
        using var stream = File.Open(_filePath,FileMode.Open,FileAccess.Read,FileShare.Read);
        using var textReader = new StreamReader(stream);
        using var jsonReader = new JsonTextReader(textReader) { SupportMultipleContent = false };

        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Include };

        while(jsonReader.Read()) {
            // Matches the first property named Datas at any nesting depth. If its value is not an
            // array, the loop breaks and nothing is yielded.
            if(jsonReader.TokenType==JsonToken.PropertyName && (string)jsonReader.Value=="Datas") {
                jsonReader.Read(); // Move to the start of the array
                if(jsonReader.TokenType!=JsonToken.StartArray) {
                    break;
                }

                while(jsonReader.Read()) {
                    if(jsonReader.TokenType==JsonToken.EndArray) {
                        // Only the first Datas array is read, and anything after its end is
                        // ignored.
                        yield break;
                    }

                    if(jsonReader.TokenType==JsonToken.StartObject) {
                        var pair = serializer.Deserialize<KeyValuePair<UniData,CellValue>>(jsonReader);

                        // A pair whose key and value both come back null equals the default pair
                        // and is skipped.
                        if(pair.Equals(default(KeyValuePair<UniData,CellValue>))) {
                            continue;
                        }

                        yield return new KeyValuePair<UniData,CellValue>(pair.Key,pair.Value);
                    }
                    else {
                        // Elements that are not objects are passed over without being
                        // deserialized.
                        jsonReader.Skip();
                    }
                }
            }
        }
    }
}
