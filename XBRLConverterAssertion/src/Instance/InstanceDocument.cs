/*
 * Loads an XBRL instance from a stream and keeps it as a process-wide singleton. The private
 * constructor parses the document and builds an XDM copy for XPath evaluation. It then reads
 * contexts, context XDM nodes, units and finally facts, in that order because facts look up
 * contexts and units by id. CreateInstanceDocument disposes any previous instance before replacing
 * it, Instance throws until one exists, and Clear and Dispose reset the shared XPath expression
 * factories and drop the singleton reference.
 */
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Instance
{
    public class InstanceDocument : XbrlDocument, IDisposable
    {
        /// <summary>
        /// Backing field for Instance, replaced by CreateInstanceDocument and set to null by Clear
        /// and Dispose.
        /// </summary>
        static InstanceDocument instanceDocument;

        /// <summary>
        /// Maps a context id to its XDM context node; filled by ReadContextsXdmNode.
        /// </summary>
        public Dictionary<string, XdmNode> ContextsXdmNode { get; internal set; } = new Dictionary<string, XdmNode>();
        public Dictionary<string, Context> Contexts { get; } = new Dictionary<string, Context>();
        public List<Fact> Facts { get; internal set; } = new List<Fact>();
        public List<Unit> Units { get; internal set; } = new List<Unit>();
        public XdmNode ThisXdmNode { get; set; }

        public static InstanceDocument Instance
        {
            get
            {
                if (instanceDocument == null)
                {
                    throw new Exception("Экземпляр документа XBRL не был загружен.");
                }
                return instanceDocument;
            }
        }

        private InstanceDocument(Stream file, XmlUrlResolver resolver, DTS dts)
           : base(dts)
        {
            XbrlDocument xDoc = new XbrlDocument(null, string.Empty, file, resolver);
            // Sets the whole thread's culture to invariant, which the later DateTime and decimal
            // parsing of contexts and facts relies on; it stays in effect after loading.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ThisXDocument = xDoc.ThisXDocument;
            TargetNamespace = xDoc.ThisXDocument.Root.Name.NamespaceName;
            namespaceManager = xDoc.ThisXDocument.CreateNamespaceManager();
            // The XDM document is built with the shared XPath2 processor from an XmlNode view of
            // the root element.
            var node = ThisXDocument.Root.GetXmlNode();
            var processor = XPath2Processor.Instance.Processor;
            ThisXdmNode = processor.NewDocumentBuilder().Build(node);
            ReadContexts();
            ReadContextsXdmNode();
            Units = ThisXDocument.Root.Elements().Where(x => x.Name.LocalName.Equals("unit")).Select(x => new Unit(x)).ToList();
            ReadFacts();
        }

        public static InstanceDocument CreateInstanceDocument(Stream file, XmlUrlResolver resolver)
        {
            // Disposing the old instance clears the shared XPath expression factories before the
            // new one is built.
            instanceDocument?.Dispose();
            instanceDocument = new InstanceDocument(file, resolver, DTS.Instance);
            return instanceDocument;
        }

        public void Clear()
        {
            XPath2ExpressionFactory.Instance.Clear();
            XPath2ExpressionContextFactory.Instance.Clear();
            instanceDocument = null;
        }

        public void Dispose()
        {
            Clear();
            instanceDocument = null;
        }

        internal void ReadContexts()
        {
            IEnumerable<XElement> contexts = ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("context"));
            foreach (XElement nodeContext in contexts)
            {
                var context = new Context(nodeContext, Dts);
                // Dictionary.Add throws on a duplicate context id.
                Contexts.Add(context.Id, context);
            }
        }

        public void ReadContextsXdmNode()
        {
            ContextsXdmNode = new Dictionary<string, XdmNode>();
            // Reuses the XDM document from the constructor when present and builds one only
            // otherwise.
            ThisXdmNode = ThisXdmNode ?? XPath2Processor.Instance.Processor.NewDocumentBuilder().Build(ThisXDocument.Root.GetXmlNode());

            // Steps from the document node to its first child, the root element, and enumerates
            // only context children in the XBRL instance namespace.
            System.Collections.IEnumerator contexts = ThisXdmNode.EnumerateAxis(XdmAxis.Child)
                .GetFirst<XdmNode>()
                .EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            while (contexts.MoveNext())
            {
                XdmNode context = (XdmNode)contexts.Current;
                System.Collections.IEnumerator attributes = context.EnumerateAxis(XdmAxis.Attribute);
                while (attributes.MoveNext())
                {
                    XdmNode node = (XdmNode)attributes.Current;
                    // Only the id attribute is used; a context without one is skipped, and a
                    // duplicate id makes Add throw.
                    if (node.NodeName.LocalName.Equals("id"))
                    {
                        ContextsXdmNode.Add(node.StringValue, context);
                        break;
                    }
                }
            }
        }

        internal void ReadFacts() 
        {
            // Every root child is offered to Fact.Create, which returns null for contexts, units
            // and other elements that aren't item or tuple concepts.
            IEnumerable<XElement> facts = ThisXDocument.Root.Elements();
            foreach (XElement node in facts)
            {
                Fact fact = Fact.Create(this, node, Dts);
                if (fact != null)
                {
                    Facts.Add(fact);
                }
            }
        }
    }
}
