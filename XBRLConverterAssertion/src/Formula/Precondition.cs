/*
 * Reads a precondition's test expression from the attribute named test, matched by local name.
 * Test stays null without that attribute.
 */
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula
{
    public class Precondition : FormulaResource
    {
        public Precondition(XBRLConverter.Assertion.Linkbase.Resource resource) : base(resource)
        {
            foreach (var attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("test"))
                    this.Test = attr.Value;
            }
        }

        public string Test { get; set; }
    }

}
