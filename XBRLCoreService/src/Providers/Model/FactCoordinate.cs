/*
 * Groups a fact's row, column and Z-axis headers and lets them be enumerated in that order.
 */
namespace XBRLCoreService.Providers.Model
{
    using XBRLCoreDomain.Table;

    public record FactCoordinate(HeaderItem Row, HeaderItem Column, HeaderItem ZAxis) : IEnumerable<HeaderItem>
    {
        public IEnumerator<HeaderItem> GetEnumerator()
        {
            // Each call builds a new three-item list. Null headers are yielded as they are.
            return new List<HeaderItem> { Row, Column, ZAxis }.GetEnumerator();
        }

        /// <see cref="System.Collections.IEnumerable.GetEnumerator"/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
