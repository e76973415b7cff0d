namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Расширение типа массив.
    /// </summary>
    public static class ArrayExtension
    {
        /// <summary>
        /// Функция преобразования массива к параметрам не более 2-х.
        /// </summary>
        /// <typeparam name="T">Тип массива.</typeparam>
        /// <param name="items">Массив.</param>
        /// <param name="t0">Первый параметр.</param>
        /// <param name="t1">Второй параметр.</param>
        public static void Deconstruct<T>(this T[] items, out T t0, out T t1) => (t0, t1) = (items.Length == 0 ? default : items[0], items.Length <= 1 ? default : items[1]);
    }
}
