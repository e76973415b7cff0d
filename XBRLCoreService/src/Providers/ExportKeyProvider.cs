using XBRLCoreDomain.Table;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Providers;

/// <summary>
/// Сервис для работы с ключом выгрузки таблиц
/// </summary>
internal sealed class ExportKeyProvider
{
    /// <summary>
    /// Генерация ключа выгрузки по таблице
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="row">Строка таблицы</param>
    /// <param name="column">Столбец таблицы</param>
    /// <returns>Ключ выгрузки таблицы</returns>
    public string GenerateExportKey(TreeBasedTable table, HeaderItem row, HeaderItem column)
    {
        // The key reads as short role, column path, then row path; only the column path can take
        // the RowRcCode offset.
        return $"{table.Role.Name.GetShortRoleName()}:{OrderNesting(column, table.Constraint.HasRowRcCode)}:{OrderNesting( row, false )}";
    }

    /// <summary>
    /// Рекурсивная генерация части ключа выгрузки по строке/столбцу
    /// </summary>
    /// <param name="headerItem">Строка/столбец таблицы</param>
    /// <param name="hasRowRcCode">Признак наличия строки RowRcCode</param>
    /// <returns>Часть ключа выгрузки таблицы</returns>
    public string OrderNesting(HeaderItem headerItem, bool hasRowRcCode = false)
    {
        // Each level gives its Order plus N when open, so a column with Order 2 under a parent
        // with Order 0 gives 0-2.
        var thisItemKey = $"{headerItem.Order}{CheckOpenHeaderItem( headerItem )}";
        if (headerItem.Parent != null)
        {
            thisItemKey = $"{OrderNesting( headerItem.Parent, hasRowRcCode )}-{thisItemKey}";
        }
        else if (hasRowRcCode)
        {
            // Only the top level is shifted by one when hasRowRcCode holds, for example Order 0
            // gives 1, while nested levels keep their Order.
            thisItemKey = $"{headerItem.Order + 1}{CheckOpenHeaderItem( headerItem )}";
        }

        return thisItemKey;
    }

    /// <summary>
    /// Проверка на открытый вертикал
    /// </summary>
    /// <param name="item">Строка/столбец таблицы</param>
    /// <returns>"N" для открытого вертикала, иначе пустая строка</returns>
    private string CheckOpenHeaderItem(HeaderItem item)
    {
        return item.IsOpenNode ? "N" : string.Empty;
    }
}
