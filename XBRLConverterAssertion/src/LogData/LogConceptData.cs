using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.LogData
{
    /// <summary>
    /// A qualified name (namespace, prefix, local name) for result logs; Value is set for typed
    /// dimension members.
    /// </summary>
    public class LogConceptData
    {
        public string Namespace { get; set; }
        public string Prefix { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Fills the name from the fact's concept and the prefix used in the instance. Fallback
        /// facts have no concept, so only the prefix is set for them.
        /// </summary>
        public void LoadData(Concept concept, string prefix)
        {
            Prefix = prefix;
            if (concept != null)
            {
                Namespace = concept.Qname.Namespace;
                Name = concept.Name;
            }
        }
    }
}
