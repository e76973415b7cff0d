/*
 * A Dictionary whose GetValue returns, for a missing key, the value given to the constructor, or
 * default(TValue) with the parameterless one, instead of throwing.
 */
namespace XBRLTaxonomy.Utilities.Models;

public class DictionatyWithDefaultValue<TKey, TValue> : Dictionary<TKey, TValue> 
{
    private readonly TValue defaultValue;

    public DictionatyWithDefaultValue() {}
    public DictionatyWithDefaultValue(TValue defaultValue) => this.defaultValue = defaultValue;
    
    public TValue GetValue(TKey key) => TryGetValue(key, out TValue value) ? value : this.defaultValue;

}
