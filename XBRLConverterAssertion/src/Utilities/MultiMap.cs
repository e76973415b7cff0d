/*
 * Groups values into sets under four-string tuple keys, so each key holds only distinct values.
 * Add and the indexer getter both create a set for an unknown key, so merely reading a key adds it
 * to Keys, while the indexer setter replaces a key's whole set.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Utilities
{
    /// <summary>
    /// Class for finding result of dimensions comparison by arc element attributes.
    /// 
    /// Example: <element1 targetRole="..."
    ///          dimension="BusinessProductsDimension"
    ///          domain="CurrencyRiskDomain"
    ///          effectiveRole="..." />
    /// 
    ///          <element2 targetRole="..."
    ///                    dimension="BusinessProductsDimension"
    ///                    member="CurrencyRiskAxis_Member_RUB"
    ///                    effectiveRole="..." />
    ///  
    ///   Tuple<targetRole, effectiveRole, dimension, domain>
    /// 
    /// </summary>
    /// <typeparam name="V"></typeparam>
    public class MultiMap<V>
    {
        /// <summary>
        /// Tuple keys compare by value, so two tuples built from equal strings reach the same set.
        /// </summary>
        private readonly Dictionary<Tuple<string, string, string, string>, HashSet<V>> dictionary = new Dictionary<Tuple<string, string, string, string>, HashSet<V>>();

        public void Add(Tuple<string, string, string, string> key, V value)
        {
            HashSet<V> container;

            if (dictionary.TryGetValue(key, out container))
            {
                // A value already present in the set is ignored, since a HashSet keeps one copy.
                container.Add(value);
                return;
            }

            container = new HashSet<V>();
            container.Add(value);
            dictionary[key] = container;
        }

        public IEnumerable<Tuple<string, string, string, string>> Keys
        {
            get
            {
                // Returns the dictionary's own key collection, which reflects keys added later,
                // including those added by reading the indexer.
                return dictionary.Keys;
            }
        }

        public HashSet<V> this[Tuple<string, string, string, string> key]
        {
            get
            {
                HashSet<V> container;
                if (!dictionary.TryGetValue(key, out container))
                {
                    container = new HashSet<V>();
                    dictionary[key] = container;
                }
                return container;
            }

            set {
                // The given set is stored by reference, and it may be null; later reads of this
                // key return it as it is.
                dictionary[key] = value;
            }
        }

        public void Clear()
        {
            dictionary?.Clear();
        }
    }
}
