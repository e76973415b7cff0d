/*
 * Builds an in-memory view of an XBRL taxonomy from prebuilt taxonomy information. It indexes
 * concepts by qualified name and id, parses each referenced linkbase file, groups arcs into base
 * sets, and drops prohibited and overridden arcs to form network relationships and graphs. The
 * constructor fixes the order: XPath extension functions are registered, concepts are indexed,
 * linkbases are loaded, base sets and networks are built, and only then are the dimension and
 * formula helpers created with this object. After that, lookup tables for dimension defaults are
 * filled; GetDimensionValueDefault reads them. Clear empties every collection and the shared XPath
 * expression factories.
 */
using System.Xml;
using System.Xml.Linq;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula.Functions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.XbrlDimension;
using XBRLConverter.Assertion.Utilities;
using System.Globalization;
namespace XBRLConverter.Assertion.Taxonomy
{
    public class DTS : IDts, IDisposable
    {
        public IAddressChanger AddressChanger { get; set; }
        public readonly Dictionary<string ,UsedDimension> usedDimensions = new Dictionary<string, UsedDimension>();
        // Dimension default
        private Dictionary<string, Dimension> dictDimDefaul;
        /// <summary>
        /// Concepts listed as inherited primary items, keyed by concept id; the first concept seen
        /// for an id is kept.
        /// </summary>
        private Dictionary<string, Concept> dictConcept;
        /// <summary>
        /// Inheritance entries keyed by the id of their primary item; the first entry per id is
        /// kept.
        /// </summary>
        private Dictionary<string, Inheritance> dictInher;

        public int usedDimensionIndex;


        public DTSDimension DtsDimension { get; set; }
        public XPathParser.Api.Processor DtsProcessor { get; set; }
        public DTSFormula DtsFormula { get; set; }

        /// <summary>
        /// Reads the static InstanceDocument.Instance on each access, so every DTS sees the same
        /// instance document.
        /// </summary>
        public InstanceDocument InstanceXbrlDoc => InstanceDocument.Instance;
        public string EntryPoint { get; set; }
        public XmlUrlResolver Resolver { get; set; }

        public ITaxonomyInfo TaxonomyInfo { get; private set; }
    
        /// <summary>
        /// Static and settable; the constructor does not assign it, so it stays whatever outside
        /// code last set.
        /// </summary>
        public static DTS Instance { get; set; }

        public bool ShowLabels { get; set; } = false;
    

        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> DictLabels { get; } =
            new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        /// <summary>
        /// Arcs grouped under the four-part key built in BuildBaseSetsofArcs; Tuple compares its
        /// items by value, so arcs with equal strings land in one entry.
        /// </summary>
        public MultiMap<Arc> BaseSetsArcs { get; } = new MultiMap<Arc>();
        /// <summary>
        /// Same keys as BaseSetsArcs minus label and reference links, holding the arcs left after
        /// prohibition and override.
        /// </summary>
        public MultiMap<Arc> NetworkRelationships { get; } = new MultiMap<Arc>();
        public List<NetworkGraph> NetworkGraphs { get; } = new List<NetworkGraph>();
        public List<LinkbaseDocument> LinkbaseDocuments { get; } = new List<LinkbaseDocument>();
        /// <summary>
        /// Replaced in the constructor by taxonomyInfo.Linkbases, so this initial empty list is
        /// discarded.
        /// </summary>
        public List<string> linkbaseRefs = new List<string>();
        public Dictionary<XmlQualifiedName, Concept> conceptByQname = new Dictionary<XmlQualifiedName, Concept>();
        public Dictionary<string, Concept> conceptById = new Dictionary<string, Concept>();
        


        public DTS( string xsdPointEntryFullName, XmlUrlResolver resolverDts , IAddressChanger addressChanger,
            ITaxonomyInfo taxonomyInfo)
        {
            // From here on, culture-sensitive parsing and formatting on this thread use the
            // invariant culture, for example '.' as the decimal separator.
            System.Threading.Thread.CurrentThread.CurrentCulture= CultureInfo.InvariantCulture;
            DtsProcessor = XPath2Processor.Instance.Processor;
            RegisterExtensionFunctions(DtsProcessor);
            // set the XmlResolver   
            Resolver = resolverDts;
            EntryPoint = xsdPointEntryFullName;
            AddressChanger = addressChanger;
            TaxonomyInfo = taxonomyInfo;
            // Stores the list returned by taxonomyInfo.Concepts; the loop below indexes the same
            // concepts.
            Concepts = taxonomyInfo.Concepts;
            foreach (Concept concept in  taxonomyInfo.Concepts)
            {
                // Dictionary.Add throws ArgumentException on a repeated qualified name, which
                // aborts construction. Ids are more lenient: empty ids are skipped and a repeated
                // id keeps the first concept.
                conceptByQname.Add(concept.Qname, concept);
                if (!string.IsNullOrEmpty(concept.Id))
                {
                    if (!conceptById.ContainsKey(concept.Id))
                    {
                        conceptById.Add(concept.Id, concept);    
                    }
                }
            }

            linkbaseRefs = taxonomyInfo.Linkbases;
            // Must run before DiscoveryDts, because the base sets are built from
            // LinkbaseDocuments.
            LoadAllLinkbases();
            DiscoveryDts();
            
            // Reset to null because LoadDefaultDimensionDictinary only fills a table that is still
            // null. That method needs DtsDimension, which DiscoveryDts has just created.
            dictDimDefaul = null;
            dictConcept = null;
            dictInher = null;
            LoadDefaultDimensionDictinary();
        }

        public void DiscoveryDts()
        {
            // Base sets must exist before network relationships, and both before DTSDimension and
            // DTSFormula receive this object.
            BuildBaseSetsofArcs();
            BuildNetworkRelationships();
            DtsDimension = new DTSDimension(this);
            DtsFormula = new DTSFormula(this);

        }

        /// <summary>
        /// Fills the three lookup tables used by GetDimensionValueDefault: dimensions that have a
        /// default, inheritances by primary item id, and inherited concepts by id. Each table is
        /// filled only if it is null, so a second call changes nothing.
        /// </summary>
        private void LoadDefaultDimensionDictinary()
        {
            if(dictDimDefaul== null)
            {
                dictDimDefaul = new Dictionary<string, Dimension>();
                foreach (Dimension dim in DtsDimension.Dimensions)
                {
                    if (dim.DefaultConcept != null)
                    {
                        try
                        {
                            Dimension dimDefault;
                            // Keyed by local name only, so dimensions "a:Region" and "b:Region"
                            // share the key "Region" and the first one wins.
                            if (!dictDimDefaul.TryGetValue(dim.QName.LocalName, out dimDefault))
                            {
                                dictDimDefaul.Add(dim.QName.LocalName, dim);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entry is logged and that entry skipped; the loop
                            // goes on with the rest.
                            Console.WriteLine("Dimensions " + dim.QName.LocalName + "\n " + ex.Message);
                        }
                    }
                }
            }
            if (dictInher == null)
            {
                dictInher = new Dictionary<string, Inheritance>();
                foreach (Inheritance inh in DtsDimension.Inheritances)
                {
                    try
                    {
                        Inheritance inherit;
                        if (!dictInher.TryGetValue(inh.PrimaryItem.Id, out inherit))
                        {
                            dictInher.Add(inh.PrimaryItem.Id, inh);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("DtsDimension.Inheritances " + inh.PrimaryItem.Id + "\n " + ex.Message);
                    }
                }
            }
            if(dictConcept == null)
            {
                // Flattens the PrimaryItemsInherited lists of every inheritance into one table.
                dictConcept = new Dictionary<string, Concept>();
                foreach (Inheritance inh in DtsDimension.Inheritances)
                {
                    foreach (Concept concepInh in inh.PrimaryItemsInherited)
                    {
                        try
                        {
                            Concept conceptDict;
                            if (!dictConcept.TryGetValue(concepInh.Id, out conceptDict))
                            {
                                dictConcept.Add(concepInh.Id, concepInh);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("PrimaryItemsInherited " + concepInh.Id + "\n " + ex.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the default member name for the dimension, but only when the concept's id is a
        /// primary item of some inheritance or one of the inherited concepts; otherwise it returns
        /// "". Example: a concept with id "c1" found in dictInher, and a dimension whose local name
        /// maps to a Dimension with DefaultConcept.Name "Total", gives "Total".
        /// </summary>
        public string GetDimensionValueDefault(Concept itemConcept, string dimension)
        {
            string defaultConceptValue = "";
            // The constructor has already built these tables, so this branch runs only if they are
            // null. Clear empties them without nulling them, so after Clear no rebuild happens and
            // every lookup yields "".
            if(dictInher == null)
            {
                dictInher = new Dictionary<string, Inheritance>();
                foreach (Inheritance inh in DtsDimension.Inheritances)
                {
                    Inheritance inherit;
                    // Unlike the constructor's loop, this one has no try/catch, so an exception
                    // from an entry propagates to the caller.
                    dictInher.TryGetValue(inh.PrimaryItem.Id, out inherit);
                    if (inherit == null)
                    {
                        dictInher.Add(inh.PrimaryItem.Id, inh);
                    }
                }
            }
            bool  found = false;
            Inheritance inheri;
            // First check: the concept is itself the primary item of an inheritance.
            dictInher.TryGetValue(itemConcept.Id, out inheri);
            if (inheri != null)
            {
                found = true;
            }
            if(!found)
            {
                if (dictConcept == null)
                {
                    dictConcept = new Dictionary<string, Concept>();
                    foreach (Inheritance inh in DtsDimension.Inheritances)
                    {
                        foreach (Concept concepInh in inh.PrimaryItemsInherited)
                        {
                            try
                            {
                                Concept conceptDict;
                                dictConcept.TryGetValue(concepInh.Id, out conceptDict);
                                if (conceptDict==null)
                                {
                                    dictConcept.Add(concepInh.Id, concepInh);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                Concept conceptInh;
                // Second check: the concept is one of the inherited primary items.
                dictConcept.TryGetValue(itemConcept.Id, out conceptInh);
                if(conceptInh != null)
                {
                    found = true;
                }
            }
            if (found)
            {
                if (dictDimDefaul == null)
                {
                    dictDimDefaul = new Dictionary<string, Dimension>();
                    foreach (Dimension dim in DtsDimension.Dimensions)
                    {
                        if (dim.DefaultConcept != null)
                        {
                            try
                            {
                                // Add without a presence check: a repeated local name throws, is
                                // logged and skipped, so the first dimension is kept.
                                dictDimDefaul.Add(dim.QName.LocalName, dim);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("GetDimensionValueDefault " + dim.QName.LocalName + "\n " + ex.Message);
                            }
                        }
                    }
                }
                Dimension dimDefault;
                // The dimension string is reduced with GetLocalName before lookup, so its
                // namespace plays no part.
                dictDimDefaul.TryGetValue(dimension.GetLocalName(), out dimDefault);
                if (dimDefault!=null)
                {
                    defaultConceptValue = dimDefault.DefaultConcept.Name;
                }
            }
            return defaultConceptValue;
        }
        /// <summary>
        /// Linear scan with no inheritance check; if several dimensions match by local name and
        /// have a default, the last one wins. Returns "" when none match.
        /// </summary>
        public string GetDimensionValueDefault(string dimensionQN)
        {
            string defaultConceptValue = "";
            foreach (Dimension dim in DtsDimension.Dimensions)
            {
                if (dim.QName.LocalName == dimensionQN.GetLocalName() && dim.DefaultConcept != null)
                {
                    defaultConceptValue = dim.DefaultConcept.Name;
                }
            }
            return defaultConceptValue;
        }


        /// <summary>
        /// Compares file names only, so "x/lab.xml" and "y/lab.xml" count as the same linkbase and
        /// the second is not loaded.
        /// </summary>
        private bool ContainsLinkbase(string path)
        {
            string nameLinkbase = GetFileName(path);
            return LinkbaseDocuments.Any(x => x.FileName.Equals(nameLinkbase));
        }

        /// <summary>
        /// Returns the text after the last '/', or the whole string if there is none. Example:
        /// "a/b/c.xml" has its last '/' at index 3, so Substring(4, 9 - 4) gives "c.xml". A path
        /// with only backslashes comes back unchanged.
        /// </summary>
        internal string GetFileName(string href)
        {
            string fileName = href;
            int index = href.LastIndexOf('/');
            if (index != -1)
            {
                fileName = href.Substring(index + 1, href.Length - (index + 1));
            }
            return fileName;
        }

        private void BuildBaseSetsofArcs()
        {
            //method to build the base sets, which is a dictionary with key the tuple[linkname, extendedlinkRole, arcname, arcrole]

            foreach (LinkbaseDocument linkbase in LinkbaseDocuments)
            {
                foreach (ExtendedLink extended in linkbase.ExtendedLinks)
                {
                    string extendedlinkRole = extended.ExtendedLinkRole.AbsoluteUri;
                    string extendedlinkName = extended.LocalName; //link name

                    // Extended links in the generic namespace are skipped, so their arcs reach no
                    // base set, network or graph.
                    if (!extended.NamespaceUri.Equals("http://xbrl.org/2008/generic") ) //exclude some arcs
                    {
                        foreach (Arc arc in extended.Arcs)
                        {
                            string arcname = arc.LocalName;
                            // AbsoluteUri throws InvalidOperationException if ArcRole holds a
                            // relative Uri.
                            string arcrole = arc.ArcRole.AbsoluteUri;

                            Tuple<string, string, string, string> tuple =
                                new Tuple<string, string, string, string>(extendedlinkName, extendedlinkRole,
                                    arcname, arcrole);
                            BaseSetsArcs.Add(tuple, arc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each base set other than label and reference links, removes arcs that are prohibited
        /// or overridden by another arc in the same set. The remainder is stored as a network
        /// relationship and wrapped in a NetworkGraph.
        /// </summary>
        private void BuildNetworkRelationships()
        {
            foreach (Tuple<string, string, string, string> key in BaseSetsArcs.Keys)
            {
                if (!key.Item1.Equals("labelLink") && !key.Item1.Equals("referenceLink"))
                {
                    HashSet<Arc> arcs = BaseSetsArcs[key];

                    // O(n^2) operation on the number of nodes.
                    List<Arc> arcsCopy = new List<Arc>(arcs);
                    // The loops iterate over a copy because arcs is modified inside them, and
                    // changing a HashSet while enumerating it throws. Since checks read the copy,
                    // an arc already removed can still prohibit or override later ones.
                    foreach (Arc arc1 in arcsCopy)
                    {
                        foreach (Arc arc2 in arcsCopy)
                        {
                            if (!ReferenceEquals(arc1,arc2))
                            {
                                // Both arcs go: the prohibited arc and the prohibiting arc, which
                                // contributes no relationship of its own.
                                if (arc1.IsProhibitedByArc(arc2))
                                {
                                    if (arcs.Contains(arc1))
                                    {
                                        Console.WriteLine($"Removing prohibited arc: {arc1.LocalName}-{arc1.FromId} to {arc1.ToId}-{arc1.ArcRole}");
                                        arcs.Remove(arc1);
                                    }

                                    if (arcs.Contains(arc2))
                                    {
                                        Console.WriteLine($"Removing prohibiting arc: {arc2.LocalName}-{arc2.FromId} to {arc2.ToId}-{arc2.ArcRole}");
                                        arcs.Remove(arc2);
                                    }
                                }

                                // Override removes only the overridden arc1; arc2 stays.
                                if (arc1.IsOverriddenByArc(arc2) && arcs.Contains(arc1))
                                {
                                    Console.WriteLine($"Removing overridden arc: {arc1.LocalName}-{arc1.FromId} to {arc1.ToId}-{arc1.ArcRole}");
                                    arcs.Remove(arc1);
                                }
                            }
                        }
                    }

                    // arcs is the set returned by BaseSetsArcs[key], modified in place above.
                    NetworkRelationships[key] = arcs;

                    // One graph is created per remaining key, even when every arc of the set was
                    // removed.
                    NetworkGraph networkGraph = new NetworkGraph(key, arcs);

                    NetworkGraphs.Add(networkGraph);
                }
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown id, whereas the two
        /// lookups below return null.
        /// </summary>
        public Concept GetConceptByID(string id)
        {
            return conceptById[id];
        }

        public Concept GetConceptByName(string ns, string name)
        {
            // XmlQualifiedName takes the local name first and the namespace second.
            XmlQualifiedName qname = new XmlQualifiedName(name, ns);
            Concept conceptInfo;
            conceptByQname.TryGetValue(qname, out conceptInfo);
            return conceptInfo;
        }

        public virtual Concept GetConceptByQname(XmlQualifiedName name)
        {
            Concept conceptInfo;
            conceptByQname.TryGetValue(name, out conceptInfo);
            return conceptInfo;
        }

        /// <summary>
        /// Called from the constructor before any linkbase is loaded, so SegmentXfi, ScenarioXfi
        /// and the two label functions receive this object while it is still being initialised.
        /// </summary>
        protected void RegisterExtensionFunctions(XPathParser.Api.Processor processor)
        {
            processor.RegisterExtensionFunction(new PrecisionXfi());
            processor.RegisterExtensionFunction(new ContextXfi());
            processor.RegisterExtensionFunction(new UnitXfi());
            processor.RegisterExtensionFunction(new UnitNumeratorXfi());
            processor.RegisterExtensionFunction(new UnitDenominatorXfi());
            processor.RegisterExtensionFunction(new MeasureNameXfi());
            processor.RegisterExtensionFunction(new PeriodXfi());
            processor.RegisterExtensionFunction(new ContextPeriodXfi());
            processor.RegisterExtensionFunction(new IsStartEndPeriodXfi());
            processor.RegisterExtensionFunction(new IsForeverPeriodXfi());
            processor.RegisterExtensionFunction(new IsDurationPeriodXfi());
            processor.RegisterExtensionFunction(new IsInstantPeriodXfi());
            processor.RegisterExtensionFunction(new PeriodStartXfi());
            processor.RegisterExtensionFunction(new PeriodEndXfi());
            processor.RegisterExtensionFunction(new PeriodInstantXfi());
            processor.RegisterExtensionFunction(new EntityXfi());
            processor.RegisterExtensionFunction(new ContextEntityXfi());
            processor.RegisterExtensionFunction(new IdentifierXfi());
            processor.RegisterExtensionFunction(new ContextIdentifierXfi());
            processor.RegisterExtensionFunction(new EntityIdentifierXfi());
            processor.RegisterExtensionFunction(new IdentifierValueXfi());
            processor.RegisterExtensionFunction(new IdentifierSchemeXfi());
            processor.RegisterExtensionFunction(new SegmentXfi(this, processor));
            processor.RegisterExtensionFunction(new EntitySegmentXfi());
            processor.RegisterExtensionFunction(new ContextSegmentXfi());
            processor.RegisterExtensionFunction(new ScenarioXfi(this, processor));
            processor.RegisterExtensionFunction(new ContextScenarioXfi());
            processor.RegisterExtensionFunction(new ItemsInInstanceXfi());
            processor.RegisterExtensionFunction(new TuplesInInstanceXfi());
            processor.RegisterExtensionFunction(new ItemsInTupleXfi());
            processor.RegisterExtensionFunction(new TuplesInTupleXfi());
            processor.RegisterExtensionFunction(new IdenticalNodesXfi());
            processor.RegisterExtensionFunction(new SEqualXfi());
            processor.RegisterExtensionFunction(new UEqualXfi());
            processor.RegisterExtensionFunction(new FactExplicitDimensionValueXfi());
            processor.RegisterExtensionFunction(new FactDimensionSequal2Xfi());
            processor.RegisterExtensionFunction(new ConceptLabelXfi(this));
            processor.RegisterExtensionFunction(new ConceptLabelQNameXfi(this));
        }

        /// <summary>
        /// Empties collections without nulling them, and does not reset the static Instance. It
        /// also clears the singleton XPath2ExpressionFactory and XPath2ExpressionContextFactory,
        /// which affects any other code using them.
        /// </summary>
        public void Clear()
        {
            LinkbaseDocuments?.Clear();
            BaseSetsArcs?.Clear();
            NetworkRelationships?.Clear();
            NetworkGraphs?.Clear();
            dictDimDefaul?.Clear();
            dictConcept?.Clear();
            dictInher?.Clear();
            DictLabels?.Clear();
            usedDimensions?.Clear();
            DtsDimension?.Clear();
            DtsFormula?.Clear();

            linkbaseRefs?.Clear();
            conceptByQname?.Clear();
            conceptById?.Clear();
            
            XPath2ExpressionFactory.Instance.Clear();
            XPath2ExpressionContextFactory.Instance.Clear();
        }

        /// <summary>
        /// Only calls Clear, so calling it more than once does no harm.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        private XmlNamespaceManager namsepaceManager;
        /// <summary>
        /// Created lazily with its own NameTable; LoadAllLinkbases merges the prefixes of every
        /// loaded linkbase into it.
        /// </summary>
        public XmlNamespaceManager NamsepaceManager
        {
            get
            {
                if (namsepaceManager == null)
                {
                    NameTable nt = new NameTable();
                    namsepaceManager = new XmlNamespaceManager(nt);
                }
                return namsepaceManager;
            }
        }

        public List<Concept> Concepts { get; set; }

        /// <summary>
        /// Each reference is opened as a local file path; the Resolver is only passed on to the
        /// linkbase parser. An XmlException is logged and rethrown, so the references after the
        /// failing one are not loaded.
        /// </summary>
        public void LoadAllLinkbases()
        {
            foreach (string entry in linkbaseRefs)
            {
                // Already-loaded file names are skipped, as ContainsLinkbase describes.
                if (!ContainsLinkbase(entry))
                {
                    LinkbaseDocument linkbase = null;
                    // The reference is opened as a file path; a missing or unreadable file throws
                    // from here without being logged.
                    using (Stream stream = new FileStream(entry, FileMode.Open, FileAccess.Read))
                    {
                        try
                        {
                            linkbase = new LinkbaseDocument(this, entry, stream, Resolver);
                        }
                        catch (XmlException xmlException)
                        {
                            Console.WriteLine("Validation error on create linkbase " + entry + "\n " + xmlException.Message);
                            throw;
                        }

                        // A root other than "linkbase" is only logged; the document is still added
                        // below.
                        if (!linkbase.ThisXDocument.Root.Name.LocalName.Equals("linkbase"))
                        {
                            Console.WriteLine("Validation error on DTS", new Exception(linkbase.ThisXDocument.BaseUri + " is not a Taxonomy, Linkbase or XBRL Instance."));
                        }

                        LinkbaseDocuments.Add(linkbase);

                        // Enumerating an XmlNamespaceManager yields prefixes. The default "" and
                        // "xmlns" are skipped, and a prefix is added only when the lookup returns
                        // null or empty, so the first linkbase to bring a prefix decides its URI.
                        foreach (string str in linkbase.NamespaceManager)
                        {
                            if (!str.Equals(String.Empty) && !str.Equals("xmlns"))
                            {
                                var prefx = str.ToString();
                                var uri = linkbase.NamespaceManager.LookupNamespace(prefx);
                                string prefixIfExists = NamsepaceManager.LookupPrefix(prefx);
                                if (string.IsNullOrEmpty(prefixIfExists))
                                {
                                    NamsepaceManager.AddNamespace(prefx, uri);
                                }
                            }
                        }
                        // Drops the parsed XML tree once its root and namespaces have been read,
                        // so it is not kept alive by the stored LinkbaseDocument.
                        linkbase.ThisXDocument = null;
                    }
                }
            }

            // After all files, forces a generation-0 collection and waits for pending finalizers.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
        }
    }
}
