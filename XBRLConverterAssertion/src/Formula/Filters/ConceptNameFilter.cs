/*
 * Keeps the facts whose concept matches one of a set of concept names. The constructor collects
 * the literal qname values from the filter resource. Each EvaluateFilter call adds the
 * qnameExpression results, evaluated against the current variable set, then resolves every name to
 * a taxonomy concept and unions the facts of those concepts.
 */
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters;

public class ConceptNameFilter : ConceptCoverFilter
{
    public List<string> ConceptNameValues { get; private set; } = new();

    private readonly List<string> conceptNameExpressions = new();

    public ConceptNameFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        // Values are trimmed and inner whitespace runs collapse to one space. The qname elements
        // are taken at any depth below the resource, not only as direct children.
        foreach (var conceptName in resource.ResourceXElement.Descendants()
                     .Where(d => d.Name.LocalName.Equals("qname")))
        {
            ConceptNameValues.Add(Regex.Replace(conceptName.Value.Trim(), @"\s+", " "));
        }

        foreach (var conceptName in resource.ResourceXElement.Descendants()
                     .Where(d => d.Name.LocalName.Equals("qnameExpression")))
        {
            conceptNameExpressions.Add(Regex.Replace(conceptName.Value.Trim(), @"\s+", " "));
        }
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        Dts = dts;
        IEnumerable<FactItem>? itemList = null;
        // Copied so that the expression results added below do not pile up in ConceptNameValues
        // across calls.
        List<string> conceptNameVals = new List<string>(ConceptNameValues);
        

        foreach (var conceptNameExpr in conceptNameExpressions)
        {
            conceptNameVals.Add(EvaluateExpression<string>(conceptNameExpr, variableSet, null, null));
        }


        foreach (var concepName in conceptNameVals)
        {
            string prefix = concepName.GetPrefix();
            string localName = concepName.GetLocalName();

            // An unprefixed name falls in the target namespace of the document holding the
            // variable set's parent link. A prefix is looked up in that document first and then in
            // the DTS.
            string ns = variableSet.ParentLink.ParentDocument.TargetNamespace;
            if (prefix != null && !prefix.Equals(string.Empty))
            {
                ns = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(prefix);
                if (string.IsNullOrEmpty(ns))
                {
                    ns = dts.NamsepaceManager.LookupNamespace(prefix);
                }
            }
            XmlQualifiedName qNameSearch = new XmlQualifiedName(localName, ns);
            Taxonomy.Concept concept = dts.GetConceptByQname(qNameSearch);
            if (concept != null)
            {

                var itemListTemp = itemsToFilter.
                Where(t => t.Concept.Qname == concept.Qname);
                if (itemListTemp.Any())
                {
                    if (itemList != null)
                    {
                        // Union drops facts already taken for an earlier name, so a name listed
                        // twice adds nothing.
                        itemList = itemList.Union(itemListTemp);
                    }
                    else
                    {
                        itemList = itemListTemp;
                    }                    
                }

            }
            else
            {
                // A name with no concept in the DTS is only written to the console and skipped.
                Console.WriteLine("Не найден концепт " + concepName);
            }


        }

        if (itemList != null)
        {
            return itemList.ToList(); 
        }
        // An empty list is returned when no name matched any fact.
        return new();
    }

}
