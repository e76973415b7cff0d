using System.Collections.Generic;
using XBRLCoreDomain.Report;

namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Расширение словаря.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// Расширение для вставки/добавления <see cref="OpenValue"/> в словарь.
        /// </summary>
        /// <param name="source">Словарь реализующий обертку.</param>
        /// <param name="openValue">Объект для вставки/добавления в обертку.</param>
        public static void Put(this Dictionary<string, Dictionary<string, string>> source, OpenValue openValue)
        {
            // A new dimension gets its own inner dictionary. A repeated ID overwrites the earlier
            // value.
            if (source.TryGetValue(openValue.MemberDimension, out var typedDiemsionValues))
                typedDiemsionValues[openValue.ID] = openValue.Value;
            else
                source.Add(openValue.MemberDimension, new Dictionary<string, string> { { openValue.ID, openValue.Value } });
        }

        /// <summary>
        /// Слияние словарей.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <typeparam name="V">Тип значения.</typeparam>
        /// <param name="baseDictionary">Словарь, в котором будут обновлены/добавлены значения.</param>
        /// <param name="source">Словарь, значения из которого будет применены к первому словарю.</param>
        public static void Merge<T, V>(this Dictionary<T, V> baseDictionary, Dictionary<T, V> source)
        {
            // Keys in source win. For example, base {a:1,b:2} merged with {b:3} gives {a:1,b:3}.
            foreach (var keyValuePair in source)
                baseDictionary[keyValuePair.Key] = keyValuePair.Value;
        }
    }
}
