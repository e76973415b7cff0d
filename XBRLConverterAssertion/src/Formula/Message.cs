/*
 * Holds a formula message resource whose Content is the element's text, concatenated from all its
 * descendant text nodes.
 */
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula
{
    public class Message : FormulaResource
    {
        public Message(XBRLConverter.Assertion.Linkbase.Resource resource) : base(resource)
        {
            this.Content = resource.ResourceXElement.Value;
        }

        public string Content { get; set; }
    }
}
