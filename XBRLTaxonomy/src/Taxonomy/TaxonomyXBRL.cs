/*
 * Loads an XBRL taxonomy from an entry-point schema and answers lookups over it. LoadEP first
 * walks the schema graph recursively, collecting concepts, roleType definitions and linkbase
 * paths. It then deserializes each linkbase and registers every element it yields in indexes keyed
 * by href, by link and xlink label, and by link and arc start label. Label, documentation and
 * preferred-label queries follow locator, arc and resource chains through those indexes.
 * Dimensions, presentation hypercubes, the table list and XPath parameters are built on first
 * access and cached, so they reflect what was loaded at that moment.
 */
using Microsoft.Extensions.Logging;
using XBRLTaxonomy.Taxonomy.Dimension;
using XBRLTaxonomy.Environment;
using System.Reflection;
using System.Xml;


namespace XBRLTaxonomy.Taxonomy
{
    using System.Xml.Serialization;
    using System.Xml.Linq;
    using Utilities;
    using XML.www_w3_org_2001_XMLSchema;
    using XML.www_xbrl_org_2003_linkbase;
    using XML.xbrl_org_2014_table;
    using XPath2Expression;
    using ReferenceMetadata.ExternalReference;
    using ReferenceMetadata;
    using XBRLTaxonomy.ReferenceLinkbaseFactory;

    public class TaxonomyXBRL : ITaxonomyXBRL
    {
        /// <summary>
        /// Arcrole URIs of the table linkbase relationships: definition node subtree, table to
        /// breakdown, breakdown to tree, and aspect node filter. They are published as constants
        /// for callers.
        /// </summary>
        public const string ARCROLE_SUBTREE = "http://xbrl.org/arcrole/2014/definition-node-subtree";
        public const string ARCROLE_TABLE_BREAKDOWN = "http://xbrl.org/arcrole/2014/table-breakdown";
        public const string ARCROLE_BREAKDOWN_TREE = "http://xbrl.org/arcrole/2014/breakdown-tree";
        public const string ARCROLE_ASPECT_NODE_FILTER = "http://xbrl.org/arcrole/2014/aspect-node-filter";

        /// <summary>
        /// The reader supplies path resolution, the current directory and the address changer used
        /// throughout loading. needToLoadLabels is only stored here.
        /// </summary>
        public TaxonomyXBRL(ITaxonomyReader taxonomyReader, bool needToLoadLabels, ILogger<TaxonomyXBRL> logger)
        {
            TaxonomyReader = taxonomyReader;
            NeedToLoadLabels = needToLoadLabels;
            this.logger = logger;
        }

        private readonly ILogger<TaxonomyXBRL> logger;

        private string version;

        /// <summary>
        /// File nodes keyed by full path. CreateTaxonomyElementFile keeps the first node created
        /// for a path, and LoadAllLinkbases attaches linkbase contents to the nodes listed here.
        /// </summary>
        private Dictionary<string, List<TaxonomyFile>> taxonomyFileByPath = new();

        /// <summary>
        /// Href-bearing elements other than locators, keyed by href. Locators are indexed per link
        /// in locatorByHref instead, so they never appear here.
        /// </summary>
        private Dictionary<string, List<IHrefElement>> elementByHref = new();
        /// <summary>
        /// Locators grouped first by owning link and then by href, so a lookup never mixes locators
        /// from different extended links.
        /// </summary>
        private Dictionary<Link, Dictionary<string, List<Locator>>> locatorByHref = new();
        /// <summary>
        /// Labeled elements (locators and resources) per link, keyed by xlink label. Arc from and
        /// to values are resolved against this index.
        /// </summary>
        private Dictionary<Link, Dictionary<string, List<ILabeledElement>>> resourceByLabel = new();
        /// <summary>
        /// Arcs per link, keyed by their from label. GetArcByStartLabel and the preferred-label
        /// search read it.
        /// </summary>
        private Dictionary<Link, Dictionary<string, List<Arc>>> arcByFromLablel = new();

        /// <summary>
        /// Created on first use by EmptyInstanceDocument and then shared as the context for
        /// parameter and expression evaluation.
        /// </summary>
        private System.Xml.XmlNode emptyInstanceDocument;

        /// <summary>
        /// Concepts by qualified name, filled only from named schema elements. Add throws if two
        /// loaded schemas declare the same qname.
        /// </summary>
        private readonly Dictionary<XmlQualifiedName, Concept> conceptByQname = new();

        private Dictionary<string, List<HashSet<XmlQualifiedName>>> presenationHypercubes;

        private TaxonomyDimensions dimensions;

        /// <summary>
        /// Filled by LoadGlobalReferenceFile and keyed by the raw xlink:from value of each
        /// reference arc. A later arc with the same from value replaces the earlier entry.
        /// </summary>
        public Dictionary<string, ReferenceMetadata.ExternalReference.ExternalReference> GlobalExternalReferencesByConceptName { get; } = new Dictionary<string, ReferenceMetadata.ExternalReference.ExternalReference>();
        /// <summary>
        /// ReferenceElements grouped by FromRole and then by From. AddElement fills it without a
        /// duplicate check.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ReferenceElement>>> ReferenceArcByRoles { get; } = new ();

        /// <summary>
        /// Every Link passed to AddElement, in load order. Unlike LinksByRole, nothing here
        /// prevents the same link from being appended twice.
        /// </summary>
        public List<Link> Links { get; } = new List<Link>();

        public Dictionary<string, List<Link>> LinksByRole { get; } = new Dictionary<string, List<Link>>();

        /// <summary>
        /// Filled by AddElement. XPathParameters and RefreshParameters iterate over it.
        /// </summary>
        public List<Parameter> Parameters { get; } = new List<Parameter>();

        /// <summary>
        /// roleType declarations from schema appinfo, keyed by role URI. ListTables uses a role's
        /// Definition when a table has no label.
        /// </summary>
        public Dictionary<string, SchemaRoleType> SchemaRoleTypes { get; } = new Dictionary<string, SchemaRoleType>();

        public List<Concept> Concepts { get; } = new List<Concept>();

        /// <summary>
        /// Full linkbase paths to load, deduplicated by exact string comparison. ReadRefsFromXsd
        /// clears the list at the start of each load.
        /// </summary>
        public List<string> LinkbaseRefs { get; } = new List<string>();

        /// <summary>
        /// Parsed schemas keyed by normalized full path. Presence here is what stops a schema file
        /// from being processed twice.
        /// </summary>
        private readonly Dictionary<string, schema> schemas = new();

        /// <summary>
        /// Shared namespace table. Prefixes from every linkbase root are merged into it, and both
        /// the fragment readers and the XPath factory resolve prefixes through it.
        /// </summary>
        public XmlNamespaceManager NamsepaceManager { get; } = new XmlNamespaceManager(new NameTable());

        public Dictionary<string, string> Expressions { get; } = new Dictionary<string, string>();

        public HashSet<string> GlobalParamNames { get; } = new HashSet<string>();

        public bool NeedToLoadLabels { get; private set; }

        public ITaxonomyReader TaxonomyReader { get; private set; }

        /// <summary>
        /// The setter also pushes the value to the reader's address changer, so the changer carries
        /// the same version as the taxonomy.
        /// </summary>
        public string Version
        {
            get => version;
            set
            {
                version = value;
                TaxonomyReader.AddressChanger.TaxonomyVersion = value;
            }
        }

        public string PathToEntryPoint { get; set; }

        /// <summary>
        /// Lazily builds a document whose only child is an empty xbrl instance root, using the
        /// shared name table.
        /// </summary>
        public XmlNode EmptyInstanceDocument
        {
            get
            {
                if (emptyInstanceDocument == null)
                {
                    var xmlDoc = new XmlDocument(NamsepaceManager.NameTable);
                    emptyInstanceDocument = xmlDoc;
                    emptyInstanceDocument.AppendChild(xmlDoc.CreateElement("xbrl", "http://www.xbrl.org/2003/instance"));
                }

                return emptyInstanceDocument;
            }
        }

        /// <summary>
        /// Built from the whole taxonomy on first read. Linkbases loaded afterwards do not cause a
        /// rebuild.
        /// </summary>
        public Dictionary<string, List<HashSet<XmlQualifiedName>>> PresenationHypercubesByRole
        {
            get
            {
                if (presenationHypercubes == null)
                {
                    presenationHypercubes = XBRLTaxonomy.Taxonomy.Presentation.PresenationHypercubeCreator.Create(this);
                }

                return presenationHypercubes;
            }
        }

        /// <summary>
        /// Built lazily. LoadEP sets it to null so that the next read after a reload constructs a
        /// fresh instance.
        /// </summary>
        public TaxonomyDimensions Dimensions
        {
            get
            {
                if (dimensions == null)
                {
                    dimensions = new TaxonomyDimensions(this);
                }

                return dimensions;
            }
            private set => dimensions = value;
        }

        /// <summary>
        /// Every deserialized object keyed by "namespace#localName". ReadElements and
        /// LoadLinkbaseElements append to it in parse order.
        /// </summary>
        public Dictionary<string, List<object>> ElementsDict { get; } = new Dictionary<string, List<object>>();

        private Dictionary<string, Type> elementTypeDict;

        /// <summary>
        /// Lazy map from "namespace#name" to a serializer type. ReadElements uses it to decide
        /// which elements to deserialize.
        /// </summary>
        public Dictionary<string, Type> ElementTypeDict
        {
            get
            {
                if (elementTypeDict == null)
                {
                    elementTypeDict = GetAssemblyTypes();
                }

                return elementTypeDict;
            }
        }

        public Dictionary<XmlQualifiedName, Parameter> TaxonomyParameterByQname { get; set; } = new Dictionary<XmlQualifiedName, Parameter>();

        /// <summary>
        /// Optional predicate on a linkbase path. LoadAllLinkbases skips paths for which it returns
        /// false.
        /// </summary>
        public Predicate<string> LinkbaseFilter { get; set; }

        private List<IExpressionVariable> xPathParameters;

        /// <summary>
        /// Built once from Parameters, with each value evaluated against the empty instance.
        /// RefreshParameters clears this cache so values are recomputed on the next access.
        /// </summary>
        public List<IExpressionVariable> XPathParameters
        {
            get
            {
                if (xPathParameters == null)
                {
                    xPathParameters = new List<IExpressionVariable>();
                    foreach (var p in this.Parameters)
                    {
                        xPathParameters.Add(new XPath2ExpressionVariable<XPath2Value>(p.Name, p.GetValue(EmptyInstanceDocument)));
                    }
                }

                return xPathParameters;
            }
        }

        private XPath2ExpressionFactory expressionFactory;

        /// <summary>
        /// On first use, takes the object returned by XPath2ExpressionFactory.Instance and sets its
        /// Namespaces to this taxonomy's namespace manager.
        /// </summary>
        private XPath2ExpressionFactory ExpressionFactory 
        { 
            get
            {
                if (expressionFactory == null)
                { 
                    expressionFactory = XPath2ExpressionFactory.Instance;
                    expressionFactory.Namespaces = NamsepaceManager;
                }

                return expressionFactory;
            }
        }

        private List<(string, string)> listTables;
        /// <summary>
        /// Returns (link role, description) pairs for every table resource among the loaded links.
        /// The description is chosen in this order: the first ru label with the 2008 label role
        /// found through the table's href, then the roleType definition for the link role, then the
        /// role plus "#" plus the table id. For example, a table with id T1 in role R that has
        /// neither a label nor a definition yields (R, "R#T1"). The list is cached after the first
        /// read.
        /// </summary>
        public List<(string, string)> ListTables
        {
            get
            {
                if (listTables != null)
                {
                    return listTables;
                }

                List<(string, string)> list = new List<(string, string)>();

                foreach (var r in FindElementsOfType<tabletype>(Links))
                {
                    // Only tables that carry an href can have labels looked up, so tables without
                    // one are left out of the list.
                    if (r.Item2.Item1 is IHrefElement hrefElement)
                    {
                        string descr = GetElementLabelByHref(hrefElement.Href, "ru", role: "http://www.xbrl.org/2008/role/label").FirstOrDefault();
                        string role = r.Item2.Item2.Role;
                        if (descr == null && SchemaRoleTypes.TryGetValue(role, out var sroleType))
                        {
                            descr = sroleType.Definition;
                        }

                        list.Add((role, descr ?? role + "#" + r.Item1.id));
                    }
                }

                listTables = list;
                return listTables;
            }
        }

        /// <summary>
        /// Returns the stored list itself, or a fresh empty list when the link or label is unknown.
        /// GetElementByHref, GetArcByStartLabel and GetTaxonomyLinkByRole follow the same pattern.
        /// </summary>
        public List<ILabeledElement> GetElementByLabelInsideLink(Link genlink, string label)
        {
            if (!resourceByLabel.TryGetValue(genlink, out var dict) || !dict.TryGetValue(label, out var item))
            {
                return new List<ILabeledElement>();
            }
            return item;
        }

        public List<IHrefElement> GetElementByHref(string href)
        {
            if (!elementByHref.TryGetValue(href, out var item))
            {
                return new List<IHrefElement>();
            }
            return item;
        }

        /// <summary>
        /// Lists every indexed href, one per line.
        /// </summary>
        public string GetElementsHref()
        {
           return String.Join(System.Environment.NewLine, elementByHref.Keys);
        }

        public List<Arc> GetArcByStartLabel(Link genlink, string label)
        {
            if (!arcByFromLablel.TryGetValue(genlink,out var dict) || !dict.TryGetValue(label, out var item))
            {
                return new List<Arc>();
            }
            return item;
        }

        public List<Link> GetTaxonomyLinkByRole(string roleUri)
        {
            if (!LinksByRole.TryGetValue(roleUri, out var list))
            {
                return new List<Link>();
            }

            return list;
        }

        /// <summary>
        /// Resolves an xlink label inside a link to concrete elements. A locator is replaced by
        /// every element registered under its href, and a resource is returned as it is. Any other
        /// ILabeledElement kind throws NotImplementedException.
        /// </summary>
        public List<IElement> GetElementByLabel(Link link, string label)
        {
            List<IElement> result = new List<IElement>();
            var elements = GetElementByLabelInsideLink(link, label);
            foreach (var m in elements)
            {
                if (m is Locator loc)
                {

                    foreach (var el in GetElementByHref(loc.Href))
                    {
                        result.Add(el);
                    }
                }
                else
                {
                    if (m is Resource res)
                    {
                        result.Add(res);
                    }
                    else
                    {
                        throw new NotImplementedException($"Не реализоана обработка элементов реализующих интерфейс ITaxonomyLabeledElement типа :{m.GetType()}");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Scans only the direct children of each link and compares the exact runtime type of the
        /// wrapped object, so subclasses of T are not returned. Each hit yields the typed object
        /// together with its wrapper and its owning link. Results are produced lazily as the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<(T, (IElement, Link))> FindElementsOfType<T>(List<Link> list)
        {
            foreach (var link in list)
            {
                foreach (var child in link.Children)
                {
                    if (child is IElement ielement && ielement.ElementObject.GetType() == typeof(T))
                    {
                        yield return ((T)ielement.ElementObject, (ielement, link));
                    }
                }
            }
        }

        /// <summary>
        /// Throws when the qname is absent. GetConceptByName returns null in that case instead.
        /// </summary>
        public IConcept GetConceptByQname(XmlQualifiedName qname)
        {
            if (conceptByQname.TryGetValue(qname, out var result))
            {
                return result;
            }
            else
            {
                throw new Exception("Концепт не найден в таксономии: " + qname.ToString());
            }
        }

        /// <summary>
        /// Converts the name to a qname with the GetQname extension before the lookup.
        /// </summary>
        public IConcept GetConceptByName(string name)
        {
            if (conceptByQname.TryGetValue(name.GetQname(), out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the given name unchanged when no concept matches. When a concept matches,
        /// returns its first ru label, or null if it has none.
        /// </summary>
        public string GetConceptLabelByConceptName(string conceptName)
        {
            if (conceptByQname.TryGetValue(conceptName.GetQname(), out var concept))
            {
                var labels = GetConceptLabelByHref(concept.Href, "ru");
                return labels.FirstOrDefault();
            }

            return conceptName;
        }

        /// <summary>
        /// A missing link or href yields an empty list rather than null.
        /// </summary>
        public List<Locator> GetLocatorByHref(Link link, string href)
        {
            List<Locator> result = null;
            locatorByHref.TryGetValue(link, out var dict);
            if (dict != null)
            {
                dict.TryGetValue(href, out result);
            }

            return result ?? new List<Locator>();
        }

        /// <summary>
        /// Documentation text uses the same generic element-label link role and arcrole as element
        /// labels. Only the resource role and the default language, English, differ.
        /// </summary>
        public List<string> GetDocumentationHref(string href, string lang = "en", string role = "http://www.xbrl.org/2008/role/documentation") 
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label");
        }

        public List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label")
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label");
        }

        public List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label")
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2003/role/link", "http://www.xbrl.org/2003/arcrole/concept-label");
        }

        /// <summary>
        /// Uses the same concept-label chain as GetConceptLabelByHref, filtered on the
        /// technical-label role instead.
        /// </summary>
        public List<string> GetConceptTechnicalLabelByHref(string href, string lang = "ru", string role = "http://www.cbr.ru/2018/role/TechnicalLabel")
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2003/role/link", "http://www.xbrl.org/2003/arcrole/concept-label");
        }

        /// <summary>
        /// Collects label texts by two routes. First, each element indexed under href that is a
        /// resource inside a link has its own arcs of the given arcrole followed. Second, for every
        /// link with linkrole, the locators pointing at href are followed in the same way. A target
        /// is kept only if it is a Label with matching lang and role. Results are concatenated
        /// without deduplication.
        /// </summary>
        public List<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label", string linkrole = "http://www.xbrl.org/2008/role/link", string arcrole = "http://xbrl.org/arcrole/2008/element-label")
        {
            List<string> result = new List<string>();

            // The link-role pass sits inside this loop. It runs only when href matches at least
            // one indexed element, and it runs once for each such element.
            foreach (var eh in GetElementByHref(href))
            {
                if (eh is Resource resource)
                {
                    if (resource.Parent is Link resourceLink)
                    {
                        // Arcs from one label are sorted by Order before their targets are
                        // resolved. For example, arcs with Order 2 and 1 are visited 1 then 2, so
                        // their labels appear in that order.
                        var arcs = GetArcByStartLabel(resourceLink, resource.Label).Where(arc => arc.Arcrole.Equals(arcrole)).OrderBy(arc => arc.Order).Select(arc => arc.To);
                        foreach (var to in arcs)
                        {
                            var toElements = this.GetElementByLabel(resourceLink, to);
                            foreach (var toElement in toElements)
                            {
                                if (toElement is Label labelElement && labelElement.Lang == lang && labelElement.Role == role)
                                {
                                    result.Add(labelElement.Text);
                                }
                            }
                        }
                    }
                }

                foreach (var genlink in GetTaxonomyLinkByRole(linkrole))
                {
                    foreach (var loc in GetLocatorByHref(genlink, href))
                    {
                        var arcs = GetArcByStartLabel(genlink, loc.Label).Where(arc => arc.Arcrole.Equals(arcrole)).OrderBy(arc => arc.Order).Select(arc => arc.To);
                        foreach (var to in arcs)
                        {
                            var toElements = this.GetElementByLabel(genlink, to);
                            foreach (var toElement in toElements)
                            {
                                if (toElement is Label labelElement && labelElement.Lang == lang && labelElement.Role == role)
                                {
                                    result.Add(labelElement.Text);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Order matters: schemas must be read first because they fill LinkbaseRefs and the file
        /// nodes that LoadAllLinkbases consumes. Resetting Dimensions forces a rebuild on next
        /// access.
        /// </summary>
        public void LoadEP()
        {
            this.Dimensions = null;
            this.ReadRefsFromXsd();
            LoadAllLinkbases();
        }

        /// <summary>
        /// Only schemas and LinkbaseRefs are cleared. Concepts, links and the lookup indexes keep
        /// whatever earlier loads put there.
        /// </summary>
        private void ReadRefsFromXsd()
        {
            //осторожно повторная загрузка будет давать вложенные приращения 
            schemas.Clear();
            LinkbaseRefs.Clear();
            // The entry point gets a parentless file node, which is passed as the parent for the
            // file node that ReadRefsFromXsdInt creates for the resolved path.
            this.ReadRefsFromXsdInt(PathToEntryPoint, CreateTaxonomyElementFile(PathToEntryPoint));
        }

        /// <summary>
        /// Recursive schema loader. A schema file is processed only the first time its full path
        /// is seen, which also prevents endless import cycles. Returns whether the schema was new.
        /// </summary>
        private bool ReadRefsFromXsdInt(string file, IParentChild parent)
        {
            // A new serializer is created on every call, and the whole file is deserialized even
            // when it later proves to be a schema already seen.
            var serializer = new XmlSerializer(typeof(XML.www_w3_org_2001_XMLSchema.schema));
            // Schema locations gathered from import, include and linkbase references. They are
            // loaded only after this file has been fully processed.
            HashSet<string> imports = new HashSet<string>();

            string currentDirectory = string.Empty;
            string fullPath = string.Empty;

            try
            {
                bool isNewSchema = false;
                bool isEP = false;
                string currentNamespace = null;
                // Remote addresses are mapped to local paths and made absolute. Backslashes are
                // then turned into slashes so that one file always maps to one key in schemas.
                fullPath = TaxonomyReader.GetFullPath(TaxonomyReader.AddressChanger.ChangeHttpAddressesToLocal(file));
                fullPath = fullPath.Replace('\\', '/');
                var currentFile = CreateTaxonomyElementFile(fullPath, parent);
                // The reader's current directory is switched to this schema's folder so that
                // relative locations resolve against it. The previous value is restored before
                // returning.
                currentDirectory = TaxonomyReader.CurrentDirectory;
                TaxonomyReader.CurrentDirectory = TaxonomyReader.GetDirectoryName(fullPath);

                using (var r = OpenReadShared(fullPath))
                {
                    var schema = (schema)serializer.Deserialize(r);

                    // Deduplication is by full file path, so a file reached a second time is
                    // skipped entirely, including its concepts and imports.
                    if (!schemas.ContainsKey(fullPath))
                    {
                        isNewSchema = true;
                        schemas.Add(fullPath, schema);

                        // загружаем импорт

                        if (schema.Items != null)
                        {
                            foreach (var item in schema.Items)
                            {
                                switch (item)
                                {
                                    case import:
                                        // Only the schema location is kept; the import's namespace
                                        // is not recorded.
                                        imports.Add(((import)item).schemaLocation);
                                        break;
                                    case include inc:
                                        imports.Add(inc.schemaLocation);
                                        break;
                                }
                            }
                        }

                        if (schema.annotation != null)
                        {
                            foreach (var anotation in schema.annotation)
                            {
                                if (anotation.Items != null)
                                {
                                    foreach (var appinfo in anotation.Items.Where(p => p is appinfo).Cast<appinfo>())
                                    {
                                        if (appinfo.Any != null)
                                        {
                                            foreach (var appinfoValue in appinfo.Any)
                                            {
                                                if (appinfoValue.LocalName == "linkbaseRef")
                                                {
                                                    var linkBaseSource = appinfoValue.Attributes["href", "http://www.w3.org/1999/xlink"].Value;
                                                    // References into the XBRL standard site are
                                                    // skipped, so base specification linkbases are not
                                                    // added or scanned.
                                                    if (!linkBaseSource.StartsWith("http://www.xbrl.org"))
                                                    {
                                                        string refLink = TaxonomyReader.GetFullPath(TaxonomyReader.AddressChanger.ChangeHttpAddressesToLocal(linkBaseSource));
                                                        if (!LinkbaseRefs.Contains(refLink))
                                                        {
                                                            LinkbaseRefs.Add(refLink);
                                                        }

                                                        // Registers the linkbase as a file node under this
                                                        // schema before its contents are parsed, so
                                                        // LoadAllLinkbases can attach the parsed elements to
                                                        // this node.
                                                        CreateTaxonomyElementFile(refLink, currentFile);


                                                        // Quickly scans the linkbase for the files named by
                                                        // its roleRef, arcroleRef and loc hrefs.
                                                        var xsf = this.ReadRefsFromLinkbase(refLink);

                                                        if (xsf.Any())
                                                        {
                                                            // Schema files among those results join the import
                                                            // set (the .xsd check ignores case), and everything
                                                            // else is added to LinkbaseRefs as another linkbase
                                                            // to load. For example, hrefs a.xsd#x and
                                                            // b-lab.xml#y arrive as a.xsd and b-lab.xml; the
                                                            // first becomes an import and the second a linkbase
                                                            // ref.
                                                            imports = imports.Union(xsf.Where(p => p.EndsWith(".xsd", true, System.Globalization.CultureInfo.InvariantCulture) && !p.StartsWith("http://www.xbrl.org"))).ToHashSet();
                                                            foreach (var po in xsf.Where(p => !p.EndsWith(".xsd", true, System.Globalization.CultureInfo.InvariantCulture) && !p.StartsWith("http://www.xbrl.org")))
                                                            {
                                                                string palt = TaxonomyReader.GetFullPath(po);
                                                                if (!LinkbaseRefs.Contains(palt)) 
                                                                {
                                                                    LinkbaseRefs.Add(palt);
                                                                }
                                                            } 
                                                        }
                                                    }
                                                }
                                                else if (appinfoValue.LocalName == "roleType" && appinfoValue.ChildNodes.Count > 0)
                                                {
                                                    // Only roleType elements that have children are
                                                    // recorded. The definition is the value of the first
                                                    // child of a non-empty definition element, and it
                                                    // stays null if there is none.
                                                    SchemaRoleType item = new SchemaRoleType() { RoleURI = appinfoValue.Attributes["roleURI"]?.Value };
                                                    foreach (var ch in appinfoValue.ChildNodes)
                                                    {
                                                        if (ch is XmlNode chNode)
                                                        {
                                                            if (chNode.ChildNodes.Count>0 && chNode.LocalName == "definition")
                                                            {
                                                                item.Definition = chNode.FirstChild?.Value;
                                                            }
                                                        }
                                                    }

                                                    // TryAdd keeps the first definition seen for a role
                                                    // URI.
                                                    SchemaRoleTypes.TryAdd(item.RoleURI, item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (schema.element != null)
                        {
                            foreach (var element in schema.element)
                            {
                                // Element declarations without a name are skipped.
                                if (element.name != null)
                                {
                                    // Each concept is indexed in three places: by href through
                                    // AddElement, in the Concepts list, and by qname.
                                    Concept concept = new Concept(schema.targetNamespace, element, this, currentFile);
                                    this.AddElement(concept);
                                    this.Concepts.Add(concept);
                                    this.conceptByQname.Add(concept.Qname, concept);
                                }
                            } 
                        }

                        // isEP marks a schema with an element list. Only such schemas are read a
                        // second time for extlist documentation.
                        if (schema.element != null)
                        {
                            isEP = true;
                            currentNamespace = schema.targetNamespace;
                        }
                    }
                }

                if (isEP)
                {
                    ReadLegacyExternalReferencesFromXsd(fullPath, currentNamespace);
                }

                // Releases the serializer and forces a generation-0 collection, waiting for
                // finalizers, before descending into imports.
                serializer = null;

                //запускаем сборщик мусора
                GC.Collect(0, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();

                // Imports are loaded only after this schema is registered, so a cycle back to its
                // file ends at the ContainsKey check.
                if (isNewSchema)
                {
                    foreach (var import in imports)
                    {
                        if (!import.StartsWith("http://www.xbrl.org"))
                        {
                            // Each import resolves relative to this schema's folder, because
                            // CurrentDirectory is still set to it at this point.
                            this.ReadRefsFromXsdInt(import, currentFile);
                        }
                    }
                }

                TaxonomyReader.CurrentDirectory = currentDirectory;

                return isNewSchema;
            }
            catch (Exception e)
            {
                // Logs the file and directory state, then rethrows. Every enclosing recursive call
                // logs again as the exception passes up to the caller of LoadEP.
                logger.LogError(
                    e,
                    $"Ошибка чтения XSD: {Path.GetFileName(file)}, TaxonomyReader.CurrentDirectory={TaxonomyReader.CurrentDirectory}, currentDirectory={currentDirectory}, fullPath={fullPath}");
                throw;
            }
        }

        /// <summary>
        /// Opens the file read-only while still letting other readers open the same file.
        /// </summary>
        private static FileStream OpenReadShared(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Re-reads the schema as XML to find element declarations whose English documentation
        /// starts with "extlist" (case ignored, leading spaces skipped). The trimmed text is copied
        /// to the matching concept's ExtensionListName. Matching uses the element name plus the
        /// schema's target namespace, so names with no registered concept are ignored.
        /// </summary>
        private void ReadLegacyExternalReferencesFromXsd(string fullPath, string targetNamespace)
        {
            using (var stream = OpenReadShared(fullPath))
            {
                var doc = XDocument.Load(stream);
                XNamespace xsd = "http://www.w3.org/2001/XMLSchema"; // текущий XML Schema namespace
                XNamespace xml = XNamespace.Xml;

                foreach (var el in doc.Descendants(xsd + "element"))
                {
                    var name = el.Attribute("name")?.Value;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }

                    // англоязычная документация элемента, начинающаяся с "extlist"
                    var extListName = el
                        .Elements(xsd + "annotation")
                        .Elements(xsd + "documentation")
                        .FirstOrDefault(d => string.Equals((string)d.Attribute(xml + "lang"), "en", StringComparison.OrdinalIgnoreCase)
                                             && !string.IsNullOrWhiteSpace(d.Value)
                                             && d.Value.TrimStart().StartsWith("extlist", StringComparison.OrdinalIgnoreCase))
                        ?.Value?.Trim();

                    if (string.IsNullOrWhiteSpace(extListName))
                    {
                        continue;
                    }

                    // Сопоставление: берём элементы схемы из conceptByQname (которые загружены ранее)
                    var q = new XmlQualifiedName(name, targetNamespace);
                    if (conceptByQname.TryGetValue(q, out var concept))
                    {
                        concept.ExtensionListName = extListName;
                    }
                }
            }
        }

        /// <summary>
        /// Always builds a new file node, but returns the existing one if its FullName is already
        /// known. The first node created for a path therefore wins, and the parent given in later
        /// calls is not recorded.
        /// </summary>
        private IElement CreateTaxonomyElementFile(string fileName, IParentChild parent = null)
        {
            TaxonomyFile el = (TaxonomyFile)GenericElementCreator.CreateTaxonomyElementFile(this, fileName, parent);
            if (this.taxonomyFileByPath.TryGetValue(el.FullName, out var result))
            {
                return result.First();
            }
            this.taxonomyFileByPath.Add(el.FullName,new List<TaxonomyFile>());
            this.taxonomyFileByPath[el.FullName].Add(el);
            return el;
        }

        /// <summary>
        /// Every element built from deserialized XML goes through AddElement, which keeps the
        /// lookup indexes in step with the element tree.
        /// </summary>
        private IElement CreateTaxonomyElement(object element, IParentChild parent = null)
        {
            IElement el = GenericElementCreator.CreateTaxonomyElement(this, element, parent);
            this.AddElement(el);
            return el;
        }

        /// <summary>
        /// Routes an element into the indexes according to its runtime kind. An href-bearing
        /// element goes either to the per-link locator index or to the global href index. A labeled
        /// element is also indexed by label within its link; it must have a non-empty label and a
        /// Link parent, or an exception is thrown. The else chain handles references, arcs and
        /// links only for elements that are not labeled. Parameters are checked independently of
        /// all the other branches.
        /// </summary>
        private void AddElement(IElement element)
        {
            if (element is IHrefElement hrefElement)
            {
                if (element is Locator locator)
                {
                    // A locator outside a link cannot be indexed per link, so this throws.
                    if (!(element.Parent is Link linkParent))
                    {
                        throw new Exception("Родительский элемент locator на является элементом link");
                    }

                    this.locatorByHref.TryAdd(linkParent, new Dictionary<string, List<Locator>>());
                    this.locatorByHref[linkParent].TryAdd(locator.Href, new List<Locator>());
                    if (!this.locatorByHref[linkParent][locator.Href].Contains(element))
                    {
                        this.locatorByHref[linkParent][locator.Href].Add(locator);
                    }
                }
                else
                {
                    // Unlike the per-link indexes, this one does no duplicate check.
                    this.elementByHref.TryAdd(hrefElement.Href, new List<IHrefElement>());
                    this.elementByHref[hrefElement.Href].Add(hrefElement);
                }
            }

            if (element is ILabeledElement labeledElement)
            {
                var label = labeledElement.Label;
                if (labeledElement.Label == null || labeledElement.Label == string.Empty)
                {
                    throw new Exception("Значение label элемента locator или resource не должно быть пусто.");
                }

                if (!(element.Parent is Link linkParent))
                {
                    throw new Exception("Родительский элемент locator или resource на является элементом link");
                }

                this.resourceByLabel.TryAdd(linkParent, new Dictionary<string, List<ILabeledElement>>());
                this.resourceByLabel[linkParent].TryAdd(label, new List<ILabeledElement>());
                if (!this.resourceByLabel[linkParent][label].Contains(element))
                {
                    this.resourceByLabel[linkParent][label].Add(labeledElement);
                }
            }
            else if (element is ReferenceElement referenceElement)
            {
                // References are grouped by FromRole and then by From, and they reach this branch
                // only when they are not labeled.
                this.ReferenceArcByRoles.TryAdd(referenceElement.FromRole, new Dictionary<string, List<ReferenceElement>>());
                this.ReferenceArcByRoles[referenceElement.FromRole].TryAdd(referenceElement.From, new List<ReferenceElement>());
                this.ReferenceArcByRoles[referenceElement.FromRole][referenceElement.From].Add(referenceElement);
            }
            else
            {
                if (element is Arc arc)
                {
                    // Arcs whose parent is not a Link are left out of the arc index without any
                    // error.
                    if (element.Parent is Link linkParent)
                    {
                        arcByFromLablel.TryAdd(linkParent, new Dictionary<string, List<Arc>>());
                        arcByFromLablel[linkParent].TryAdd(arc.From, new List<Arc>());
                        if (!arcByFromLablel[linkParent][arc.From].Contains(element))
                        {
                            arcByFromLablel[linkParent][arc.From].Add(arc);
                        }
                    }
                }
                else if (element is Link link)
                {
                    // Links are indexed by role without duplicates, but they are always appended
                    // to Links.
                    this.LinksByRole.TryAdd(link.Role, new List<Link>());
                    if (!this.LinksByRole[link.Role].Contains(link))
                    {
                        this.LinksByRole[link.Role].Add(link);
                    }

                    Links.Add(link);
                }
            }

            if (element is Parameter parameter)
            {
                this.Parameters.Add(parameter);
                // Add throws if two parameters share a qname.
                this.TaxonomyParameterByQname.Add(parameter.Name, parameter);
            }
        }

        /// <summary>
        /// Streams through the linkbase and returns the distinct files referenced by roleRef,
        /// arcroleRef and loc hrefs, with fragments removed. Relative paths are combined with the
        /// linkbase's folder, while http and https addresses are kept as they are. Duplicates are
        /// removed ignoring case. For example, loc href ../a.xsd#c1 in /t/x/lab.xml becomes the
        /// reader's combination of /t/x and ../a.xsd.
        /// </summary>
        private List<string> ReadRefsFromLinkbase(string file)
        {
            // Парсим только нужные места, без создания модели .NET XmlSerializer.
            // roleRef/arcroleRef/loc: href="...xsd#frag"
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using var fs = OpenReadShared(file);
            using var xr = XmlReader.Create(fs);

            while (xr.Read())
            {
                if (xr.NodeType != XmlNodeType.Element) continue;

                // link:roleRef, link:arcroleRef, link:loc (по LocalName)
                if (xr.LocalName is not ("roleRef" or "arcroleRef" or "loc")) continue;

                // href в namespace xlink (или без префикса — на практике встречается и так, и так)
                var href =
                    xr.GetAttribute("href", "http://www.w3.org/1999/xlink") ??
                    xr.GetAttribute("href");

                if (string.IsNullOrWhiteSpace(href)) continue;

                // отрезаем фрагмент #...
                var noFrag = href.Contains('#') ? href.Split('#', 2)[0] : href;
                if (string.IsNullOrWhiteSpace(noFrag)) continue;

                // Если в linkbase встречаются относительные href (не http/https), разрешаем их
                // относительно файла linkbase.
                if (!noFrag.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !noFrag.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    var baseDir = TaxonomyReader.GetDirectoryName(file);
                    noFrag = TaxonomyReader.Combine(baseDir, noFrag);
                }

                // нормализуем слэши (Windows путь -> ok, дубль быстро отсечёт HashSet)
                set.Add(noFrag.Replace('\\', '/'));
            }

            return set.ToList();
        }

        /// <summary>
        /// Maps "namespace#name" to each type in this assembly that has an XmlRoot attribute. The
        /// name is ElementName, or the type name when ElementName is empty. Two types producing the
        /// same key make Add throw.
        /// </summary>
        private Dictionary<string, Type> GetAssemblyTypes()
        {
            Dictionary<string, Type> elemDict = new Dictionary<string, Type>();

            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                foreach (XmlRootAttribute xmlRoot in type.GetCustomAttributes(typeof(XmlRootAttribute), false).Cast<XmlRootAttribute>())
                {
                    string ns = xmlRoot.Namespace + "#" + (xmlRoot.ElementName != string.Empty ? xmlRoot.ElementName : type.Name);
                    elemDict.Add(ns, type);
                }
            }

            return elemDict;
        }

        /// <summary>
        /// Walks an XML fragment. Each element whose "namespace#localName" maps to a serializer
        /// type has its whole subtree deserialized, registered under parent and recorded in
        /// ElementsDict, and then that subtree is walked again with the new element as parent.
        /// Elements without a mapped type are passed through, so their descendants are still
        /// scanned.
        /// </summary>
        private void ReadElements(string element, IParentChild parent, string parentElement = "")
        {
            using (var sr = new StringReader(element))
            using (var reader = GetXmlReader(sr))
            {
                bool positioned = false;
                // ReadOuterXml already leaves the reader on the next node, so positioned skips the
                // Read that would otherwise jump over a sibling.
                while (positioned || reader.Read())
                {
                    positioned = false;
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string type = reader.NamespaceURI + "#" + reader.LocalName;
                        // The parentElement check stops the nested walk from re-matching its own
                        // root, which would recurse endlessly. Nested elements of that same type
                        // are not deserialized either, although their descendants are still
                        // scanned.
                        if (parentElement != type && this.ElementTypeDict.TryGetValue(type, out var t))
                        {
                            string outStr = reader.ReadOuterXml();
                            positioned = true;

                            var linkbase = Deserialize(outStr, t);
                            IElement newTElement = (IElement)CreateTaxonomyElement(linkbase, parent);
                            if (ElementsDict.TryGetValue(type, out var list))
                            {
                                list.Add(linkbase);
                            }
                            else
                            {
                                this.ElementsDict.Add(type, new List<object>() { linkbase });
                            }

                            this.ReadElements(outStr, newTElement, type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the contents of every path in LinkbaseRefs. A reference file matching a fixed path
        /// pattern is loaded first through LoadGlobalReferenceFile and then skipped in the main
        /// loop. Every other path must pass LinkbaseFilter; it is then parsed under the file nodes
        /// already known for it, or under a new file node that is recorded afterwards.
        /// </summary>
        private void LoadAllLinkbases()
        {
            // 1. Сначала тяжёлый индекс (если он есть в списке) — без него ряд файлов будут не готовы
            var heavyIndexPath = LinkbaseRefs.FirstOrDefault(r =>
                r.Contains("www.cbr.ru/xbrl/udr/dim") &&
                r.EndsWith("-reference.xml", StringComparison.OrdinalIgnoreCase));

            // Если тяжёлый индекс есть и он действительно есть на диске - грузим первым
            if (!string.IsNullOrEmpty(heavyIndexPath) && File.Exists(heavyIndexPath))
            {
                LoadGlobalReferenceFile(heavyIndexPath);
            }

            // 2. Затем все остальные
            foreach (var path in LinkbaseRefs)
            {
                if (path.Equals(heavyIndexPath, StringComparison.OrdinalIgnoreCase))
                    continue; // Пропускаем, если он уже загружен

                // With no LinkbaseFilter set, every linkbase is loaded.
                if (LinkbaseFilter?.Invoke(path) ?? true)
                {
                    if (taxonomyFileByPath.TryGetValue(path, out var list))
                    {
                        foreach (var taxonomyElement in taxonomyFileByPath[path])
                        {
                            LoadLinkbaseElements(path, taxonomyElement);
                        }
                    }
                    else
                    {
                        TaxonomyFile taxonomyElement = (TaxonomyFile)GenericElementCreator.CreateTaxonomyElementFile(this, path);
                        LoadLinkbaseElements(path, taxonomyElement);
                        this.taxonomyFileByPath.Add(path, new List<TaxonomyFile>() { taxonomyElement });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first referenceLink of the file with LINQ to XML instead of the serializer.
        /// Namespaces come from the root's declared prefixes, with fixed defaults when a prefix is
        /// missing. A Link with that link's role is indexed, and each referenceArc is passed to
        /// ExternalReferenceFactory. Results that are ExternalReferences are attached to the link,
        /// indexed and stored by their from value; any other result is not kept.
        /// </summary>
        private void LoadGlobalReferenceFile(string filePath)
        {
            var doc = XDocument.Load(filePath);
            XNamespace ns = doc.Root?.GetNamespaceOfPrefix("link")?.NamespaceName ?? "http://www.xbrl.org/2003/linkbase";
            XNamespace xlink = doc.Root?.GetNamespaceOfPrefix("xlink")?.NamespaceName ?? "http://www.w3.org/1999/xlink";
            XNamespace dimInt = doc.Root?.GetNamespaceOfPrefix("dim-int")?.NamespaceName ?? "http://www.cbr.ru/xbrl/udr/dim/dim-int";

            var globalRefLink = doc.Descendants(ns + "referenceLink").FirstOrDefault();
            // Without a referenceLink, nothing is loaded and no link is created.
            if (globalRefLink == null) return;

            string roleAttr = globalRefLink.Attribute(xlink + "role")?.Value ?? "http://www.cbr.ru/xbrl/udr/dim/dim-int/ExtList";
            // This link has no parent file node but is indexed through AddElement like any other
            // link.
            var genLink = new Link(this, new XML.www_xbrl_org_2003_linkbase.referenceLink { role = roleAttr });
            AddElement(genLink);

            foreach (var arcEl in globalRefLink.Elements(ns + "referenceArc"))
            {
                var refArc = CreateReferenceArcFromXElement(arcEl, xlink, dimInt, "dim-int");

                // Сохраняем для быстрого поиска без TryParseExternalReference
                var conceptNameFull = arcEl.Attribute(xlink + "from")?.Value;

                ExternalReferenceFactory exFactory = new XBRLTaxonomy.ReferenceLinkbaseFactory.ExternalReferenceFactory();
                if (exFactory.Create(this, refArc, genLink) is ReferenceMetadata.ExternalReference.ExternalReference extRef)
                {
                    genLink.AddChild(extRef);
                    AddElement(extRef);
                    // Indexer assignment, so a repeated from value overwrites the earlier entry. A
                    // missing from attribute gives a null key, which makes Dictionary throw.
                    GlobalExternalReferencesByConceptName[conceptNameFull]=extRef;
                }
                
            }
        }

        /// <summary>
        /// Copies every attribute into a case-insensitive dictionary keyed by local name only, then
        /// sets arcrole, from, to and title from the xlink namespace.
        /// </summary>
        private referenceArc CreateReferenceArcFromXElement(XElement arcEl, XNamespace xlinkNs, XNamespace dimIntNs, string dimIntPrefix)
        {
            var refArc = new referenceArc
            {
                // Инициализируем словарь для кастомных атрибутов
                Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };

            // Копируем ВСЕ атрибуты вручную. 
            // Благодаря XNamespace, XML-парсер сам разрулит префиксы-алиасы (d1p1, myDim и т.д.)
            foreach (var attr in arcEl.Attributes())
            {
                // Ключом служит локальное имя атрибута.
                string key = attr.Name.LocalName;
                if (attr.Name.Namespace == dimIntNs)
                {
                    key = attr.Name.LocalName ?? "";
                }

                // Attributes from different namespaces that share a local name collide here. For
                // example, xlink:from and dim-int:from both map to the key "from", and the one
                // later in document order wins.
                refArc.Attributes[key] = attr.Value;
            }

            // Устанавливаем стандартные атрибуты xlink
            refArc.arcrole = arcEl.Attribute(xlinkNs + "arcrole")?.Value;
            refArc.from = arcEl.Attribute(xlinkNs + "from")?.Value;
            refArc.to = arcEl.Attribute(xlinkNs + "to")?.Value;
            refArc.title = arcEl.Attribute(xlinkNs + "title")?.Value;
            return refArc;
        }

        /// <summary>
        /// For each linkbase element in the file, merges its xmlns declarations into the shared
        /// namespace manager, deserializes the whole element, and registers it under p.
        /// ReadElements then walks the element's inner content.
        /// </summary>
        private linkbase LoadLinkbaseElements(string file, IParentChild p)
        {
            linkbase result = null;

            using (var fs = OpenReadShared(file))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == nameof(linkbase))
                        {
                            // Парсинг атрибутов xmlns
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    if (reader.LocalName == "xmlns")
                                    {
                                        // A default namespace declaration replaces the manager's
                                        // current default.
                                        this.NamsepaceManager.AddNamespace("", reader.Value);
                                    }
                                    else if (reader.Prefix == "xmlns")
                                    {
                                        string ns = this.NamsepaceManager.LookupNamespace(reader.LocalName);
                                        if (ns == null)
                                        {
                                            this.NamsepaceManager.AddNamespace(reader.LocalName, reader.Value);
                                        }
                                        else
                                        {
                                            // If a prefix is already bound to a different URI, and
                                            // that URI has no prefix yet, the URI is added under
                                            // the prefix followed by the first free number. For
                                            // example, if gen is bound to A and this file binds
                                            // gen to B, B becomes gen1, or gen2 if gen1 is taken.
                                            // The unsuffixed gen still resolves to A.
                                            if (!ns.Equals(reader.Value) && this.NamsepaceManager.LookupPrefix(reader.Value) == null)
                                            {
                                                int counter = 1;

                                                while (NamsepaceManager.LookupNamespace($"{reader.LocalName}{counter}") != null)
                                                {
                                                    counter++;
                                                }

                                                this.NamsepaceManager.AddNamespace($"{reader.LocalName}{counter}", reader.Value);
                                            }
                                        }
                                    }
                                }
                            }
                            // Returns to the element so that ReadOuterXml reads the whole linkbase
                            // rather than an attribute.
                            reader.MoveToElement();


                            string outStr = reader.ReadOuterXml();

                            var linkbase = Deserialize<linkbase>(outStr);
                            result = linkbase;
                            IParentChild newTElement = (IParentChild)CreateTaxonomyElement(linkbase, p);
                            string type = reader.NamespaceURI + "#" + reader.LocalName;

                            if (ElementsDict.TryGetValue(type, out var list))
                            {
                                list.Add(linkbase);
                            }
                            else
                            {
                                this.ElementsDict.Add(type, new List<object>() { linkbase });
                            }

                            result = null;

                            //запускаем сборщик мусора
                            GC.Collect(0, GCCollectionMode.Forced);
                            GC.WaitForPendingFinalizers();

                            // Child elements are read from the same text through fragment readers
                            // that share the namespace manager.
                            this.ReadElements(outStr, newTElement);
                        }
                    }
                    return result;
                }
            }
        }

        private T Deserialize<T>(string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringReader reader = new StringReader(file))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Fragment conformance allows the input to hold several top-level elements. The parser
        /// context supplies the shared namespace manager, so prefixes can be resolved through the
        /// bindings gathered from linkbase roots.
        /// </summary>
        private System.Xml.XmlReader GetXmlReader(TextReader input)
        {
            return XmlReader.Create(input, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Fragment, IgnoreComments = true }, new XmlParserContext(null, this.NamsepaceManager, null, XmlSpace.None));
        }

        /// <summary>
        /// Uses the fragment reader so that the serializer sees the shared namespace bindings.
        /// </summary>
        private object Deserialize(string file, System.Type t)
        {
            XmlSerializer serializer = null;
            object result = null;

            using (StringReader reader = new StringReader(file))
            {
                using (var xr = GetXmlReader(reader))
                {
                    serializer = new XmlSerializer(t);
                    result = serializer.Deserialize(xr);

                    return result;
                }
            }
        }

        /// <summary>
        /// Clears each parameter's cached value for the empty instance and drops the
        /// XPathParameters list. The next expression evaluation therefore recomputes every
        /// parameter value.
        /// </summary>
        public void RefreshParameters()
        {
            foreach (var p in this.Parameters)
            {
                p.ClearValue(EmptyInstanceDocument);
            }

            this.xPathParameters = null;
        }

        /// <summary>
        /// Evaluates the expression with the empty instance document as context and every taxonomy
        /// parameter bound as a variable. The library converts the result to a string.
        /// </summary>
        public string EvaluateExpression(string expression)
        {
            var xPathExpression = ExpressionFactory.GetExpression(expression);
            var context = XPath2ExpressionContextFactory.Instance.GetExpressionContext(this.EmptyInstanceDocument);
            return xPathExpression.EvaluateExpression<string>(context, this.XPathParameters);
        }

        /// <summary>
        /// Finds the first link with the given role that contains any presentation arc, then the
        /// first locator in it for the concept's href. It returns the preferredLabel of the first
        /// presentation arc that points to that locator's label. Null is returned when any step
        /// finds nothing. Which arc is found first depends on the enumeration order of the per-from
        /// dictionary.
        /// </summary>
        public string GetPreferredLabelRoleForConcept(string role, string conceptHref)
        {
            // минимально: 1 вызов по роли и дальше только кэшированные локаторы/стрелки
            Link link = GetTaxonomyLinkByRole(role).FirstOrDefault(IsPresentationLink);
            if (link == null)
            {
                return null;
            }

            // Only the first locator for the href is considered, even if the link holds several.
            var locator = this.GetLocatorByHref(link, conceptHref).FirstOrDefault();
            if (locator == null)
            {
                return null;
            }

            string preferredLabel = null;
            if (this.arcByFromLablel.TryGetValue(link, out var dict))
            {
                foreach (var arcs in dict.Values)
                {
                    foreach (var arc in arcs)
                    {
                        if (arc.To == locator.Label && arc is PresentationArc pArc && !string.IsNullOrEmpty(pArc.PreferedLabel))
                        {
                            preferredLabel = pArc.PreferedLabel;
                            break;
                        }
                    }

                    if (preferredLabel != null)
                    {
                        break;
                    }
                }
            }

            return preferredLabel;
        }

        /// <summary>
        /// A link counts as a presentation link when any of its indexed arcs is a PresentationArc.
        /// A link with no indexed arcs never qualifies.
        /// </summary>
        private bool IsPresentationLink(Link link) =>
            this.arcByFromLablel.TryGetValue(link, out var dict) &&
            dict.Values.Any(list => list.Any(a => a is PresentationArc));

    }
}
