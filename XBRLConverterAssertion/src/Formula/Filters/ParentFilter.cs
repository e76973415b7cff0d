/*
 * Keeps facts whose XML parent element has a given local name, or, under Complement, facts whose
 * parent has any other name. The constructor reads the target name from the resource once, and
 * EvaluateFilter compares it against the parent of each fact element in turn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class ParentFilter : Filter
    {
        public string Parent { get; set; }

        public ParentFilter(Resource resource, DTS dts): base(resource,dts) 
        {
            // Only a qname element whose own parent is named "parent" counts, and the first one
            // found in document order is used.
            XElement parent = resource.ResourceXElement.Descendants()
                              .Where(d => d.Parent.Name.LocalName.Equals("parent") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (parent != null)
            {
                string parentcontent = parent.Value;
                parentcontent = parentcontent.TrimEnd().TrimStart();
                // Runs of whitespace inside the name are collapsed to a single space after
                // trimming both ends.
                parentcontent = Regex.Replace(parentcontent, @"\s+", " ");
                Parent = parentcontent;
            }

            XElement parentExpression = resource.ResourceXElement.Descendants()
                              .Where(d => d.Parent.Name.LocalName.Equals("parent") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
            // When a qnameExpression is present, it overrides any literal qname read above. It is
            // evaluated once here, with no variable set and no context item, so it cannot refer to
            // fact variables.
            if (parentExpression != null)
            {
                string parentExpr = Regex.Replace(parentExpression.Value.Trim(), @"\s+", " ");
                Parent = EvaluateExpression<string>(parentExpr, null, null, null);
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            Dts = dts;
            List<FactItem> factItemRange = new List<FactItem>();
            string parent;
            // Only the part after the first colon is kept, so "ns:schedule" gives "schedule". With
            // no colon, IndexOf returns -1 and the whole string is used. The namespace is never
            // compared, only the local name.
            parent = Parent.Substring(Parent.IndexOf(':') + 1, Parent.Length - (Parent.IndexOf(':') + 1));

            foreach (FactItem itemToFilter in itemsToFilter)
            {
                if (Complement)
                {
                   if(!itemToFilter.FactElement.Parent.Name.LocalName.Equals(parent))
                    factItemRange.Add(itemToFilter);
                }
                else
                {
                   if (itemToFilter.FactElement.Parent.Name.LocalName.Equals(parent))
                        factItemRange.Add(itemToFilter);
                }
            }
            return factItemRange;
        }
    }
}
