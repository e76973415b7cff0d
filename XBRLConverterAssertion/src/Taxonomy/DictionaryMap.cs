/*
 * Keeps a list of values under each string key, so one key can collect many values in insertion
 * order. Add appends to the key's list and creates the list on first use. The indexer getter
 * likewise creates and stores an empty list for an unseen key, so merely reading a key makes it
 * appear in Keys.
 */
using System.Collections.Generic;
namespace XBRLConverter.Assertion.Taxonomy
{
    public class DictionaryMap<V>
    {
        private readonly Dictionary<string, List<V>> dictionary = new Dictionary<string, List<V>>();

        public void Add(string key, V value)
        {
            List<V> l;
            // Reuses the stored list, so a caller that obtained the same list through the indexer
            // sees values added later.
            if (dictionary.TryGetValue(key, out l))
            {                 
                l.Add(value);
            }
            else
            {
                l = new List<V> { value };
                dictionary[key] = l;
            }
        }

        public IEnumerable<string> Keys => dictionary.Keys; 

        /// <summary>
        /// Если ключа нет в словаре, он будет создан
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<V> this[string key]
        {
            // Returns the stored list itself, so changes the caller makes to it are changes to the
            // map.
            get
            {
                List<V> l;
                if (!dictionary.TryGetValue(key, out l))
                {
                    l = new List<V>();
                    dictionary[key] = l;
                }
                return l;
            }
            set
            {
                List<V> v;
                if (!dictionary.TryGetValue(key, out v))
                {
                    var list = new List<V>();
                    dictionary[key] = list;
                }
            }
        }

        public void Clear()
        {
            dictionary.Clear();
        }
    }
}
