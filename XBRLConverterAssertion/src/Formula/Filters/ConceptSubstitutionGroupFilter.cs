/*
 * Keeps facts whose concept belongs to a named substitution group. When strict is false, the item
 * group also takes dimensionItem and hypercubeItem concepts, and Complement inverts the choice.
 * The group name is fixed at construction from a literal qname or a qnameExpression.
 */
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters;

public class ConceptSubstitutionGroupFilter : ConceptCoverFilter
{
    public bool Strict { get; set; }
    public string SubstitutionGroup { get; set; }

    public ConceptSubstitutionGroupFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        // bool.Parse accepts only true or false, ignoring case and surrounding space. It throws
        // FormatException for any other value, including the empty string used when the attribute
        // is missing.
        Strict = bool.Parse((string)resource.ResourceXElement.Attribute("strict") ?? string.Empty);

        var qname = resource
            .ResourceXElement
            .Descendants()
            .Where(d => d.Name.LocalName.Equals("qname"))
            .FirstOrDefault();
        if (qname is not null)
        {
            var tempVal = qname.Value;
            tempVal = tempVal.TrimEnd().TrimStart();
            tempVal = Regex.Replace(tempVal, @"\s+", " ");
            SubstitutionGroup = tempVal;
        }


        var qnameExpression = resource
            .ResourceXElement
            .Descendants()
            .Where(d => d.Name.LocalName.Equals("qnameExpression"))
            .FirstOrDefault();
        // A qnameExpression replaces a literal qname. It is evaluated once here, with no variable
        // set.
        if (qnameExpression is not null)
        {
            var val = Regex.Replace(qnameExpression.Value.Trim(), @"\s+", " ");
            SubstitutionGroup = EvaluateExpression<string>(val, null, null, null);
        }
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        Dts = dts;

        List<FactItem> temp = new List<FactItem>();

        foreach (var item in itemsToFilter)
        {
            // Only the part after the first colon is compared, so xbrli:item becomes item. With no
            // colon, IndexOf gives -1 and the whole string is kept. The result is matched against
            // the name of the concept's enum value.
            string sbG = SubstitutionGroup.Substring(SubstitutionGroup.IndexOf(':') + 1);
            var subGroup = item.Concept.SubstitutionGroup.ToString();
            // Strict matching takes the named group only; non-strict also takes the groups derived
            // from it, which for item are dimensionItem and hypercubeItem.
            if (Strict)
            {

                if (Complement)
                {
                    if (!subGroup.Equals(sbG))
                    {
                        temp.Add(item);
                    }
                }
                else
                {
                    if (subGroup.Equals(sbG))
                    {
                        temp.Add(item);
                    }
                }

            }
            else if (Complement ^ (subGroup.Equals(sbG) || (sbG.Equals("item") && item.Concept.SubstitutionGroup is EnumSubstitutionGroup.dimensionItem or EnumSubstitutionGroup.hypercubeItem)))
            {
                // Reached when Complement XOR the non-strict match is true. With sbG item, a
                // dimensionItem fact is kept normally and skipped under Complement.
                temp.Add(item);
            }
        }
        return temp;
    }
}
