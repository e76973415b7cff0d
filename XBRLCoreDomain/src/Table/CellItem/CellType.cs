/*
 * Value types a table cell can hold, with some alternate names that share a value.
 */
namespace XBRLCoreDomain.Table.CellItem
{
    public enum CellType
    {
        String,
        Date,
        /// <summary>
        /// An alias takes its target's value, and the next member counts on from it, so DateTime is
        /// 2.
        /// </summary>
        DATE = Date,
        DateTime,
        DateTimeCell = DateTime,
        Enum,
        Enum2,
        Integer,        
        Decimal,        
        DecimalCell = Decimal,
        Period,        
        Autoincrement,
        NoDecimalsMonetary,
        Monetary,
        MonetaryCell = Monetary,
        NonNegativeInteger,
        Boolean,
        NonNegativeMonetary,
        NonNegativeNoDecimalsMonetary,
        PositiveInteger,
        Enum2Item,
        Enum2Set,
        Default
    }
}
