namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Общие расширения.
    /// </summary>
    public static class Generic
    {
        /// <summary>
        /// Сравнение без порядка.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="checkedValue">Сравниваемое значение.</param>
        /// <param name="arguments">Строки, с которыми сравнивается основное значение.</param>
        public static bool In<T>(this T checkedValue, params T[] arguments)
        {
            // Matches by Equals on the checked value, so a null checkedValue throws. An empty
            // argument list returns false.
            foreach (var arg in arguments)
            {
                // Returns at the first match, so duplicate arguments do not matter.
                if (checkedValue.Equals(arg))
                    return true;
            }

            return false;
        }
    }
}
