/*
 * Links one context's member value to the shared UsedDimension for its axis; Id copies that
 * entry's Id, which contexts sort by.
 */
using System.Xml;

namespace XBRLConverter.Assertion.Instance
{
    public class FactItemDimension
    {
        public int Id { get; set; }
        public UsedDimension Dimension { get; set; }
        public XmlQualifiedName Value { get; set; }

        public override string ToString()
        {
            return Dimension.OriginalName;
        }
    }
}
