namespace XBRLCoreDomain.Report
{
    /// <summary>Маска отчета</summary>
    [Flags]
    public enum ReportMask
    {
        /// <summary>
        /// Отчет любого формата
        /// </summary>
        All = 1,
        /// <summary>
        /// Отчет длиной 19 символов, содержащий только цифры и символ '_'
        /// </summary>
        Nika = 2,
        /// <summary>
        /// Отчет, совпадающий с форматом Guid(прим."b45b900f-6354-44c0-9495-94acc43882f9")
        /// </summary>
        Guid = 4,
        /// <summary>
        /// Тестовый отчет, имя которого начинается с test_
        /// </summary>
        Test = 8,
        /// <summary>
        /// Отчет, имеющий имя, не попадающий под остальные варианты
        /// </summary>
        Custom = 16
    }

    public static class ReportMaskExtensions
    {
        /// <summary>
        /// Проверить маску на соответствие по Id
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="id"></param>
        public static bool Matches(this ReportMask mask, string id)
        {
            // All matches any id, whatever other flags are set.
            if (mask.HasFlag(ReportMask.All))
                return true;

            // For example "2023_0101_12345_678" is 19 characters of digits and '_' and counts as
            // Nika.
            bool is_nika = id.Length == 19 && id.All(c => char.IsDigit(c) || c == '_');
            bool is_test = id.StartsWith("test_", StringComparison.OrdinalIgnoreCase);
            // An id can be Nika, Guid and Test at once; every flag it meets counts.
            bool is_guid = Guid.TryParse(id, out var _);
            // Custom applies only to ids that fit none of the other three patterns.
            bool is_custom = !is_nika && !is_guid && !is_test;

            // A mask of 0 has no flags and never matches.
            return (mask.HasFlag(ReportMask.Nika) && is_nika)
                || (mask.HasFlag(ReportMask.Guid) && is_guid)
                || (mask.HasFlag(ReportMask.Test) && is_test)
                || (mask.HasFlag(ReportMask.Custom) && is_custom)
                ;
        }
    }
}
