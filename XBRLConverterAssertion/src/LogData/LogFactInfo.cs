/*
 * Bundles the logged details of one fact; Concept and Context start as empty instances, so callers
 * can fill them without null checks.
 */
namespace XBRLConverter.Assertion.LogData
{
    public class LogFactInfo
    {
        public LogConceptData Concept { get; set; } = new LogConceptData();
        public LogContextData Context { get; set; } = new LogContextData();
        public string Value { get; set; }
        public string LabelRole { get; set; }
        public string UnitName { get; set; }
    }
}
