/*
 * Records a severity locator's target id and title only when the locator points at one fixed
 * severities document URI; for any other document both stay null. FormulaProcessor compares this
 * id with "ERROR" and "WARNING".
 */
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula
{
    public class MessageSeverity
    {
        public string HrefResourceId { get; set; }

        public string Title { get; set; }

        public MessageSeverity(Locator resource)
        {
            if (resource.HrefDocumentUri.Equals("http://www.xbrl.org/2016/severities.xml"))
            {
                HrefResourceId = resource.HrefResourceId;
                Title = resource.Title;
            }
        }
    }
}
