/*
 * One method turns a cell's string value into a MatrixValue using the report and the table; the
 * other maps a value and a yId to a string.
 */
using XBRLCoreDomain;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreService.Interfaces.Export
{
    public interface IEnumFinderService
    {
        MatrixValue GetEnumValueIfNeed(XBRLCoreDomain.Report.Report report, TreeBasedTable table, Cell cell, string value);
        string GetOpenRowEnumValue(TreeBasedTable table, string value, string yId);
    }
}
