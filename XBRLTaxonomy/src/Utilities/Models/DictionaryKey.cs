/*
 * A default-value dictionary that can serve as a key. Equality and hashing both depend on the
 * entries and not on their enumeration order.
 */
namespace XBRLTaxonomy.Utilities.Models;

public class DictionaryKey<TKey, TValue> : DictionatyWithDefaultValue<TKey, TValue>
{
    public DictionaryKey() {}
    public DictionaryKey(TValue defaultValue) : base(defaultValue) {}

    public override bool Equals(object obj)
    {
        // Equality needs the same entries, in any enumeration order.
        return obj is Dictionary<TKey, TValue> dictionary && Count == dictionary.Count
            && this.All(item => dictionary.TryGetValue(item.Key, out var value)
                && EqualityComparer<TValue>.Default.Equals(item.Value, value));
    }

    public override int GetHashCode()
    {
        var hashcode = 0;
        foreach (var item in this)
        {
            // XOR does not depend on order, so equal dictionaries hash alike however they
            // enumerate; an empty one hashes to 0.
            hashcode ^= item.Key.GetHashCode() + item.Value.GetHashCode();
        }
        return hashcode;
    }
}
