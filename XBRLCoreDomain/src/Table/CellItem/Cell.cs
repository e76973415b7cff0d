/*
 * Identifies one table cell by its column, row and Z-axis coordinates; as a record, two cells with
 * equal coordinates compare equal.
 */
namespace XBRLCoreDomain.Table.CellItem
{
    public record Cell
    {
        public Cell()
        {

        }

        public Cell(Coordinate column,
                    Coordinate row,
                    Coordinate zAxis)
        {
            Column = column;
            Row = row;
            ZAxis = zAxis;
        }

        public Coordinate ZAxis { get; set; }
        public Coordinate Row { get; set; }
        public Coordinate Column { get; set; }
    }
}
