/*
 * Reads a general variable's select expression from its resource. Select stays null without a
 * select attribute. FormulaProcessor parses the select of PRIORITY variables as an integer.
 */
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula
{
    public class GeneralVariable : Variable
    {
        public string Select { get; set; }

        public GeneralVariable(Resource resource) : base(resource)
        {
            foreach (var attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("select"))
                    this.Select = attr.Value;
            }
        }
    }
}
