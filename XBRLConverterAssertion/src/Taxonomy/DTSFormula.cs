using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>  
    /// A Discoverable Taxonomy Set (<seealso cref="DTS"/>) representing the collection of all 
    /// formula defined in the document and linkbase set, whose references are reacheable
    /// from the entry points of a DTS.  XBRL Formula (<code>XBRLFormula</code>) defines the rules
    /// for creating computational rules in XBRL.
    /// </summary> 
    public class DTSFormula
    {
        private readonly DTS dts;

        /// <summary>  
        /// Initializes a new instance of the <see cref="DTSFormula"/> class.
        /// .
        /// <param name="dtsXbrl">The Discoverable Taxonomy Set (DTS).</param>
        /// </summary>  
        public DTSFormula(DTS dtsXbrl)
        {
            dts = dtsXbrl;
            BuildFormulaLinkbase();
        }

        /// <summary> 
        /// Gets the namespaces including prefixes and namespace URIs present
        /// in the document. Example: ((prefix, http://www.example.com/namespace)).
        /// </summary>
        public Dictionary<string, string> Namespaces { get; } = new Dictionary<string, string>();

        /// <summary>  
        /// Gets all Value Assertions <seealso cref="ValueAssertion"/> that have been declared
        /// in the Discoverable Taxonomy Set <seealso cref="DTS"/>.
        /// </summary>   
        public List<ValueAssertion> ValueAssertions { get; } = new List<ValueAssertion>();

        /// <summary>  
        /// Gets all Existence Assertions <seealso cref="ExistenceAssertion"/> that have been declared
        /// in the Discoverable Taxonomy Set <seealso cref="DTS"/>.
        /// </summary>   
        public List<ExistenceAssertion> ExistenceAssertions { get; } = new List<ExistenceAssertion>();

        /// <summary>
        /// Builds the formula linkbase.
        /// </summary>
        private void BuildFormulaLinkbase()
        {
            foreach (LinkbaseDocument ld in dts.LinkbaseDocuments)
            {
                // A linkbase counts as a formula linkbase when it declares a namespace with the
                // prefix "variable".
                bool isFormulaLinkbase = ld.NamespaceManager.HasNamespace("variable");

                if (isFormulaLinkbase)
                {
                    // Namespaces must be collected before the assertions are built, because each
                    // assertion is given the shared Namespaces dictionary.
                    GetNamespaces(ld);
                    BuildFormulaLinkbase(ld);
                }
            }
        }

        /// <summary>
        /// Builds the formula linkbase.
        /// </summary>
        /// <param name="linkbase">The linkbase document.</param>
        private void BuildFormulaLinkbase(LinkbaseDocument linkbase)
        {
            foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
            {
                ValueAssertions.AddRange(extendedLink.Resources.Where(r => r.LocalName.Equals("valueAssertion")).Select(x => new ValueAssertion(x, Namespaces, dts)));
                ExistenceAssertions.AddRange(extendedLink.Resources.Where(r => r.LocalName.Equals("existenceAssertion")).Select(x => new ExistenceAssertion(x, Namespaces, dts)));
            }
        }

        /// <summary>
        /// Gets the namespaces.
        /// </summary>
        /// <param name="linkbase">The linkbase document.</param>
        private void GetNamespaces(LinkbaseDocument linkbase)
        {
            foreach (var attributes in linkbase.RootAttributes)
            {
                bool isNameSpaceXmlNS = attributes.IsNamespaceDeclaration;
                // The first document to declare a prefix wins; a later declaration of the same
                // prefix with a different URI is ignored.
                bool validateNamespaceWCKey = !Namespaces.ContainsKey(attributes.Name.LocalName);
                if (isNameSpaceXmlNS && validateNamespaceWCKey)
                {
                    // For a default namespace declaration the local name is "xmlns", so that key
                    // holds the default namespace URI.
                    Namespaces.Add(attributes.Name.LocalName, attributes.Value);
                }
            }
        }

        /// <summary>
        /// Clear all loaded linkbases.
        /// </summary>
        public void Clear()
        {
            Namespaces?.Clear();
            ValueAssertions?.Clear();
            ExistenceAssertions?.Clear();
        }
    }
}
