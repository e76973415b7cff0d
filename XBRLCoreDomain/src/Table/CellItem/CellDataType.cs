/*
 * Numeric categories of a cell's data, with Other for the rest.
 */
namespace XBRLCoreDomain.Table.CellItem
{
    public enum CellDataType
    {
        Other,
        Integer,
        Decimal,
        Monetary
    }
}
