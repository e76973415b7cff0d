/*
 * Base type for instance facts, and the factory that decides which child elements of an instance
 * or tuple become facts. Create skips elements in the XBRL linkbase, ISO 4217 and instance
 * namespaces and in W3C namespaces. It then looks the element up as a concept and builds a
 * FactItem or FactTuple from its substitution group, returning null otherwise. The constructors
 * store the DTS and parent instance and resolve Concept from the element's qualified name.
 */
using XBRLConverter.Assertion.Taxonomy;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace XBRLConverter.Assertion.Instance
{
    public class Fact
    {
        protected DTS dts;
        public InstanceDocument ParentInstance { get; set; }
        public XElement FactElement { get; set; }
        public Concept Concept { get; protected set; }

        internal Fact()
        {
        }

        internal Fact(InstanceDocument parentInstance, XElement factElement, DTS dtsFact)
        {
            dts = dtsFact;
            ParentInstance = parentInstance;
            FactElement = factElement;
            XmlQualifiedName factQname = new XmlQualifiedName(factElement.Name.LocalName, factElement.Name.NamespaceName);
            // The concept is looked up through the parent instance's Dts, not the dtsFact
            // argument.
            Concept = parentInstance.Dts.GetConceptByQname(factQname);
        }

        internal static Fact Create(InstanceDocument parentInstance, XElement factElement, DTS dts)
        {
            Fact fact = null;
            if (!IsXbrlNamespace(factElement.Name.NamespaceName))
            {
                if (!IsW3Namespace(factElement.Name.NamespaceName))
                {
                    if (factElement.NodeType != XmlNodeType.Comment)
                    {
                        Concept concept = parentInstance.Dts.GetConceptByName(factElement.Name.NamespaceName, factElement.Name.LocalName);
                        if (concept != null)
                        {
                            // Concepts in any other substitution group leave fact null.
                            switch (concept.SubstitutionGroup)
                            {
                                case EnumSubstitutionGroup.item:
                                    {
                                        fact = new FactItem(parentInstance, factElement, dts);
                                        break;
                                    }

                                case EnumSubstitutionGroup.tuple:
                                    {
                                        fact = new FactTuple(parentInstance, factElement, dts);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return fact;
        }

        private static bool IsXbrlNamespace(string candidateNamespace)
        {
            return candidateNamespace.Equals(@"http://www.xbrl.org/2003/linkbase") || candidateNamespace.Equals(@"http://www.xbrl.org/2003/iso4217") || candidateNamespace.Equals(@"http://www.xbrl.org/2003/instance");
        }

        /// <summary>
        /// An empty namespace returns false. Any other text must parse as an absolute URI or the
        /// Uri constructor throws, and the host is compared after lowercasing.
        /// </summary>
        private static bool IsW3Namespace(string candidateNamespace)
        {
            candidateNamespace = candidateNamespace.Trim();
            if (candidateNamespace.Length == 0)
            {
                return false;
            }
            Uri uri = new Uri(candidateNamespace);
            return uri.Host.ToLower().Equals(@"www.w3.org");
        }
    }
}
