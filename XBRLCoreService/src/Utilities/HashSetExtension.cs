using System.Collections.Generic;

namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Helpers that let callers reuse one shared instance per equal value.
    /// </summary>
    public static class HashSetExtension
    {
        /// <summary>
        /// Функция, которая в случае если объект был добавлен в список, возвращает этот же саомый объект, иначе возвращает объект из коллекции
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="source">Коллекция в которую будет добавлен объект.</param>
        /// <param name="value">Объект.</param>
        /// <returns></returns>
        public static T GetAfterAdd<T>(this HashSet<T> source, T value)
        {
            //Не обходимо в случае если объекта нет, то метод Add добавит объект в список и вернем тот же самый объект value
            //Если объект есть, то метод TryGetValue вернет сам объект
            if (source.Add(value))
            {
                // The value was new, so the caller's object is now the stored one.
                return value;
            }
            else
            {
                // The value was already present, so the stored equal object replaces the argument
                // and callers keep sharing that one instance.
                source.TryGetValue(value, out value);
                return value;
            }
        }
    }
}
