/*
 * Base for taxonomy message texts: it stores the raw string, and MessageType is written to JSON as
 * its name, not its number, through JsonStringEnumConverter.
 */
using System.Text.Json.Serialization;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLAssertion.EvaluationResults.TextResult
{
    public abstract class TaxonomyMessage
    {
        public TaxonomyMessage(string taxonomyMessageString) {
            this.TaxonomyMessageString = taxonomyMessageString;
        }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MessageType MessageType { get; set; }

        public string TaxonomyMessageString { get; set; }
    }
}
