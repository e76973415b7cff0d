/*
 * Wraps message text and always marks it as Terse, whatever the text contains.
 */
using XBRLConverter.Assertion.Utilities;

namespace XBRLAssertion.EvaluationResults.TextResult
{
    public class TerseMessage : TaxonomyMessage
    {
        public TerseMessage(string taxonomyMessageString) : base(taxonomyMessageString)
        {
            this.MessageType = MessageType.Terse;
        }
    }
}
