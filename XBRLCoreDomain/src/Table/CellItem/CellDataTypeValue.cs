/*
 * Holds a cell value's decimals, precision and unit identifier as raw, unparsed strings.
 */
namespace XBRLCoreDomain.Table.CellItem
{
    public record CellDataTypeValue
    {
        public CellDataTypeValue()
        {

        }

        /// <summary>
        /// The @ prefix lets the keyword decimal serve as a parameter name.
        /// </summary>
        public CellDataTypeValue(string @decimal,
                                 string unitId,
                                 string precision)
        {
            Decimal = @decimal;
            UnitId = unitId;
            Precision = precision;
        }

        public string Decimal { get; set; }
        public string Precision { get; set; }
        public string UnitId { get; set; }
    }
}
