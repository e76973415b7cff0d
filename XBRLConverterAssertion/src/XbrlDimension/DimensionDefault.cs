namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Связь domain-member; dimension-default из расширения.
    /// </summary>
    public class DimensionDefault: DRSRelationship
    {
        /// <summary>
        /// Измерение.
        /// </summary>
        public Dimension Dimension { get; set; }
    }
}
