/*
 * Holds one XBRL fact as raw strings: name, context and unit references, decimals, value and id,
 * with nothing parsed.
 */
namespace XBRLCoreDomain.UnitTest
{
    public class FactInfo
    {
        public string Name { get; set; }

        public string ContextRef { get; set; }

        public string UnitRef { get; set; }

        public string Decimals { get; set; }

        public string Value { get; set; }

        public string Id { get; set; }
    }
}
