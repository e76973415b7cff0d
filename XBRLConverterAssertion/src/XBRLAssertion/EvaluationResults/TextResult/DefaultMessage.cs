/*
 * Wraps message text, marking it Terse when the text contains "terse" in any letter case and
 * otherwise keeping the default MessageType.
 */
using System;
using System.Linq;

namespace XBRLAssertion.EvaluationResults.TextResult
{
    public class DefaultMessage : TaxonomyMessage
    {
        public DefaultMessage(string taxonomyMessageString) : base(taxonomyMessageString)
        {
            if (taxonomyMessageString.Contains("terse", StringComparison.OrdinalIgnoreCase))
                this.MessageType = MessageType.Terse;
        }
    }
}
