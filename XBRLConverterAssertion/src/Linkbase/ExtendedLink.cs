/*
 * Builds an in-memory view of one XBRL extended link element. The constructor records the
 * element's name and role, then reads its locator children, then its resource children, then its
 * arc children. Locators and resources are indexed by their xlink label. Each arc is linked to its
 * from and to locators and its to resource as soon as it is read, so the first two passes must
 * finish before arcs are read. The three Dict* collections are left empty here and filled later by
 * LinkbaseDocument.
 */
using System.Text.Encodings.Web;
using System.Xml.Linq;
using System.Xml.XPath;
using XBRLAssertion.Exception;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Linkbase;

public class ExtendedLink
{
    public string NamespaceUri { get; set; } //NamespaceOfXLinkType
    public string LocalName { get; set; }
    public Uri ExtendedLinkRole { get; set; }

    public XbrlDocument ParentDocument { get; set; }

    public List<Locator> Locators { get; } = new();

    /// <summary>
    /// Several locators may share one label, so each label maps to every locator that carries it,
    /// in document order.
    /// </summary>
    public Dictionary<string, List<Locator>> LocatorByLabel { get; } = new();

    public List<Resource> Resources { get; } = new();

    public Dictionary<string, List<Resource>> ResourceByLabel { get; } = new();

    public List<Arc> Arcs { get; } = new();
    /// <summary>
    /// These three indexes are filled by LinkbaseDocument after construction: arcs keyed by FromId,
    /// resources keyed by Label, and resources keyed by Id.
    /// </summary>
    public Dictionary<string, List<Arc>> DictArcs { get; } = new();
    public Dictionary<string, List<Resource>> DictResource { get; } = new();
    public Dictionary<string, List<Resource>> DictResourceId { get; } = new();

    internal ExtendedLink(XElement extendedLinkElement, XbrlDocument document)
    {
        ParentDocument = document;
        LocalName = extendedLinkElement.Name.LocalName;
        NamespaceUri = extendedLinkElement.Name.NamespaceName;
        // A missing role, or one that is not an absolute URI, makes the Uri constructor throw.
        // That is turned into a ValidationException, which stops construction of the link.
        var role = extendedLinkElement.GetAttributeValue("role");
        try
        {
            ExtendedLinkRole = new Uri(role);
        }
        catch (System.Exception e)
        {
            Console.WriteLine("Validation error on Uri:", e);
            throw new ValidationException("Неверное значение аттрибута role. Невозможно создать объект Uri. role = " + role);
        }

        // Order matters: ReadArcs resolves arcs through the label indexes, which stay empty until
        // the first two calls have run.
        ReadLocators(extendedLinkElement);
        ReadResources(extendedLinkElement);
        ReadArcs(extendedLinkElement);
    }

    private void ReadLocators(XElement extendedLinkElement)
    {
        foreach (var element in extendedLinkElement.Elements())
        {
            // Matched by local name only, so a loc element in any namespace is taken.
            if (element.Name.LocalName.Equals("loc"))
            {
                var locator = new Locator(element);
                Locators.Add(locator);
                List<Locator> locatorsForLabel;
                if (!LocatorByLabel.TryGetValue(locator.Label, out locatorsForLabel))
                {
                    locatorsForLabel = new List<Locator>();
                    LocatorByLabel.Add(locator.Label, locatorsForLabel);
                }
                locatorsForLabel.Add(locator);
            }
        }
    }

    private void ReadResources(XElement extentedLinkNode)
    {
        XNamespace xlinkns = "http://www.w3.org/1999/xlink";

        Resource resource = null;
        string elementId = "";

        // This is the extended link's own role, found by local name in any namespace. Resource
        // uses it as the role when a child has no role attribute of its own.
        string roleName = extentedLinkNode.Attributes().FirstOrDefault(x => x.Name.LocalName == "role")?.Value;

        foreach (var element in extentedLinkNode.Elements())
        {
            if (element.Name.LocalName.Equals("label"))
            {
                // A missing xlink:label gives an empty string key rather than null, so the label
                // index below never receives a null key.
                elementId =  (string)element.Attribute(xlinkns + "label") ?? string.Empty;
                resource = new Label(element, elementId, roleName, this);
            }
            else if (element.Name.LocalName.Equals("reference"))
            {
                elementId =  (string)element.Attribute(xlinkns + "label") ?? string.Empty; 
                resource = new Reference(element, elementId, roleName, this);
            }
            else if (element.Name.LocalName.Equals("footnote"))
            {
                elementId =  (string)element.Attribute(xlinkns + "label") ?? string.Empty; 
                resource = new Footnote(element, elementId, roleName, this);
            }
            else
            {
                // Other children become plain resources only when xlink:type is exactly resource.
                // Locators and arcs fall through and leave resource null.
                var xattr = element.Attribute(xlinkns + "type");
                if (xattr != null && xattr.Value.Equals("resource"))
                {
                    elementId =  (string)element.Attribute(xlinkns + "label") ?? string.Empty;
                    resource = new Resource(element, elementId, roleName, this);
                }
            }

            if (resource != null)
            {
                Resources.Add(resource);
                List<Resource> resourcesForLabel;
                if (!ResourceByLabel.TryGetValue(resource.Label, out resourcesForLabel))
                {
                    resourcesForLabel = new List<Resource>();
                    ResourceByLabel.Add(resource.Label, resourcesForLabel);
                }

                resourcesForLabel.Add(resource);
                // Reset so that a following child that is not a resource is not added a second
                // time.
                resource = null;
            }

        }
    }

    private void ReadArcs(XElement extendedLinkElement)
    {
        foreach (var element in extendedLinkElement.Elements())
        {
            XNamespace xlinkns = "http://www.w3.org/1999/xlink";
            string elementType = (string)element.Attribute(xlinkns + "type") ?? string.Empty;
            // Only children whose xlink:type is arc are read; the element name is not checked.
            if (elementType.Equals("arc"))
            {
                var arc = new Arc(element, this);
                Arcs.Add(arc);
                ResolveLocators(arc);
            }
        }
    }
    private void ResolveLocators(Arc currentArc)
    {
        // Each lookup gives the first element with that label, or null. An arc pointing at a
        // resource rather than a locator ends up with ToLocator null and ToResource set.
        currentArc.FromLocator = GetLocator(currentArc.FromId);
        currentArc.ToLocator = GetLocator(currentArc.ToId);
                
        currentArc.ToResource = GetResource(currentArc.ToId);
    }

    /// <summary>
    /// Gives the first resource registered under the label, or null when there is none. The label
    /// must not be null, since Dictionary lookups reject null keys.
    /// </summary>
    private Resource GetResource(string locatorLabel)
    {
        List<Resource> resource;
        bool located = ResourceByLabel.TryGetValue(locatorLabel, out resource);
        if (located)
        {
            if (resource == null)
                return null;
            else
                return resource.FirstOrDefault();
        }
        return null;
    }

    /// <summary>
    /// Same lookup as GetResource but over locators: the first locator with this label, or null. A
    /// null label makes the dictionary lookup throw.
    /// </summary>
    public Locator GetLocator(string label)
    {
        List<Locator> locator;
        bool located = LocatorByLabel.TryGetValue(label, out locator);
        if (located)
        {
            if (locator == null)
                return null;
            return locator.FirstOrDefault();
        }
        return null;
    }

}
