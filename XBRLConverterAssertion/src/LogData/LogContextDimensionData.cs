/*
 * Holds one logged dimension member: the axis concept, its member concept, and whether it is
 * explicit or typed.
 */
namespace XBRLConverter.Assertion.LogData
{
    public class LogContextDimensionData
    {
        public MemberType MemberType { get; set; }
        public LogConceptData Dimension { get; set; }
        public LogConceptData Domain { get; set; }
    }
}
