/*
 * Represents a footnote resource. It keeps the id and role that Resource set, then overwrites
 * Title and Label from any attribute named title or label in any namespace, with the last match
 * winning.
 */
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;
using System.Text.Json.Serialization;

namespace XBRLConverter.Assertion.Linkbase;

public class Footnote : Resource
{

    internal Footnote(XElement footnoteElement, string label, string roleName, ExtendedLink extendedLink) :
        base(footnoteElement, label, roleName, extendedLink)
    {
        foreach (var a in footnoteElement.Attributes())
        {
            if (a.Name.LocalName.Equals("title"))
            {
                this.Title = a.Value;
            }
            else if (a.Name.LocalName.Equals("label"))
            {
                this.Label = a.Value;
            }
        }
    }

}
