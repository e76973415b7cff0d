/*
 * Checks whether two dictionaries hold the same entries in any order. Counts must match, every key
 * of the first must be in the second, and values must match, either as string sets or by default
 * equality.
 */
namespace XBRLCoreDomain.Comparers;

public static class DictionaryComparer
{
    public static bool DictionaryStringHashSetEquals(Dictionary<string, HashSet<string>> dict1, Dictionary<string, HashSet<string>> dict2)
    {
        // The same instance counts as equal, and so do two nulls; a single null then counts as
        // unequal.
        if (ReferenceEquals(dict1, dict2)) 
            return true;
        
        if (dict1 == null || dict2 == null)
            return false;
        
        if (dict1.Count != dict2.Count)
            return false;

        foreach (var kvp in dict1)
        {
            if (!dict2.TryGetValue(kvp.Key, out var value))
                return false;

            if (kvp.Value.Count != value.Count)
                return false;

            // SetEquals ignores order, so {a,b} matches {b,a}. Equal counts plus every dict1 key
            // found in dict2 means the key sets are the same.
            if (!kvp.Value.SetEquals(value))
                return false;
        }
        return true;
    }
    
    public static bool AreDictionariesEqual<TKey, TValue>(Dictionary<TKey, TValue> dict1, Dictionary<TKey, TValue> dict2)
    {
        if (dict1.Count != dict2.Count)
            return false;

        foreach (var kvp in dict1)
        {
            // Values are compared with EqualityComparer<TValue>.Default, so the result follows
            // TValue's own Equals.
            if (!dict2.TryGetValue(kvp.Key, out var value) || !EqualityComparer<TValue>.Default.Equals(kvp.Value, value))
                return false;
        }
        return true;
    }
}
