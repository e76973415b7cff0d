/*
 * Loads a linkbase document and turns its extended links into ExtendedLink objects. It then builds
 * per-link lookup indexes and, when the DTS has no TaxonomyInfo, a concept label table in
 * Dts.DictLabels. All of this runs in ReadLinkbaseNode from the constructor, after the base class
 * has loaded ThisXDocument and NamespaceManager. Index and label building log exceptions to the
 * console instead of throwing, so a failure leaves the indexes or the label table partly filled. A
 * ValidationException from an ExtendedLink with a bad role is not caught here and ends
 * construction.
 */
using System.Xml;
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Linkbase;

public class LinkbaseDocument : XbrlDocument
{
    private XElement linkbaseElement;

    public IEnumerable<XAttribute> RootAttributes { get; set; }

    public List<ExtendedLink> ExtendedLinks { get; set; } = new();

    public LinkbaseDocument(DTS dtsXbrl, string linkbaseFilename, Stream file, XmlUrlResolver resolver) : base(dtsXbrl, linkbaseFilename, file, resolver)
    {
        ReadLinkbaseNode();
    }

    private void ReadLinkbaseNode()
    {
        RootAttributes = ThisXDocument.Root.Attributes();
        linkbaseElement = ThisXDocument.Root;
        // When the namespace manager reports a variable namespace, every extended link is read,
        // not only label and definition links.
        bool bVar = NamespaceManager.HasNamespace("variable");

        foreach (var element in linkbaseElement.Elements())
        {
            XNamespace xlinkns = "http://www.w3.org/1999/xlink";
            string elementType = (string)element.Attribute(xlinkns + "type") ?? string.Empty;
            string elementName = element.Name.LocalName ?? string.Empty;

            if (elementType.Equals("extended"))
            {
                // The non-short-circuit | gives the same result as || here: an extended child is
                // read if it is a labelLink or a definitionLink, or if bVar is true. Children
                // whose xlink:type is not extended are always skipped.
                if ((elementName.Equals("labelLink") || elementName.Equals("definitionLink")) | bVar )
                {
                    var extendedLink = new ExtendedLink(element, this);
                    ExtendedLinks.Add(extendedLink);
                }
            }
        }
	// These are declared outside the try blocks so the catch handlers can report which link role
	// and identifiers were being processed when something failed.
	string XlRole = "";
	string element_id= "";
	string element_Label= "";
        string elLocLabel ="";

        try
        {
           List<string> dict = new();


            foreach (var el0 in ExtendedLinks)
            {

                XlRole = el0.ExtendedLinkRole.ToString();


                // Groups each link's arcs by FromId, so all arcs leaving one label share a list,
                // kept in document order. A failure on one arc is logged and the loop moves on to
                // the next arc.
                foreach (var arc in el0.Arcs)
                {
                    try
                    { 
                        element_id = arc.FromId;
                        List<Arc> target_arc0;                         
                        el0.DictArcs.TryGetValue(element_id,out target_arc0);
                        if (target_arc0 == null)
                        {
                            target_arc0 = new List<Arc>();                            
                            el0.DictArcs.Add(element_id, target_arc0);
                        }

                        target_arc0.Add(arc);   
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("Dictionary ARc Build ADD  err link role=" + XlRole + $" FromId = {element_id}\n " + ex.Message);
                    }
                }

                // Each resource goes into two indexes, one by Label and one by Id. Labels and
                // references use their xlink label as Id, so both keys match for them. Footnotes
                // and plain resources use their id attribute, or an empty string when it is
                // absent, so all such resources without an id share one list.
                foreach (var res in el0.Resources)
                {
                    try
                    { 
                        element_Label = res.Label;
                        List<Resource> target_Res0;
                        el0.DictResource.TryGetValue(element_Label, out target_Res0);

                        if (target_Res0 == null)
                        {
                            target_Res0 = new List<Resource>();
                            el0.DictResource.Add(element_Label, target_Res0);
                        }

                        target_Res0.Add(res);   

                        element_id = res.Id;
                        target_Res0 = null;
                        el0.DictResourceId.TryGetValue(element_id, out target_Res0);
                        if (target_Res0 == null)
                        {
                            target_Res0 = new List<Resource>();
                            el0.DictResourceId.Add(element_id, target_Res0);
                        }
                        target_Res0.Add(res);
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("Dictionary Resource Build ADD  err link role={id_genlink} ResourceLabel = {id_res}\\n " + ex.Message);
                    }
                }
            }
        }

        catch (System.Exception ex)
        {
            Console.WriteLine("Dictionary arc Build  err " + XlRole + "\n " + ex.Message);
        }

        // The label table is built only when the DTS has no TaxonomyInfo; otherwise this block is
        // skipped.
        if (Dts.TaxonomyInfo == null)
        {
            try
            {

                // This reads straight from the XML rather than from ExtendedLinks, and only from
                // the first labelLink child of the root. Further labelLinks in the same file add
                // nothing to the table.
                var root = this.ThisXDocument.Elements().FirstOrDefault();
                var labelRoot = root?.Elements().FirstOrDefault(el => el.Name.LocalName == "labelLink");
                             
                if (labelRoot != null && labelRoot.Name.LocalName == "labelLink")
                {
                    var atributesRole = labelRoot.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "role");
                    var children = labelRoot.Elements().ToList();

                    var locs = children.Where(el => el.Name.LocalName == "loc").ToList();

                    var labelarcs = children.Where(el => el.Name.LocalName == "labelArc");
                    var labels = children.Where(el => el.Name.LocalName == "label").ToList();

                    // dict_from maps an arc's from label to every labelArc leaving it, and dict_to
                    // maps an xlink label to every label element carrying it. Attributes are
                    // matched by local name in any namespace. An element missing the attribute
                    // makes Value throw, which the outer catch logs.
                    Dictionary<string, List<XElement>> dict_from = new();
                    Dictionary<string, List<XElement>> dict_to = new();
                    List<XElement> target_el;


                    foreach (var el in labelarcs)
                    {
                        string element1 = el.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "from").Value;
                        if (!dict_from.TryGetValue(element1, out target_el))
                        {
                            target_el = new List<XElement>();
                            dict_from.Add(element1, target_el);
                        }

                        target_el.Add(el);

                    }

                    foreach (var el1 in labels)
                    {
                        string element1 =  el1.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "label").Value;
                        if (!dict_to.TryGetValue(element1, out target_el))
                        {
                            target_el = new List<XElement>();
                            dict_to.Add(element1, target_el);
                        }

                        target_el.Add(el1);

                    }

                    {
                        elLocLabel = "";
                        string id_hrefLoc = "";

                        foreach (var loc in locs)
                        {

                            var attr = loc.Attributes().ToList();
                            id_hrefLoc = attr.FirstOrDefault(a => a.Name.LocalName == "href").Value;

                            elLocLabel = attr.FirstOrDefault(a => a.Name.LocalName == "label").Value;
                            if (!string.IsNullOrEmpty(elLocLabel))
                            {

                                Dictionary<string, Dictionary<string, string>> target_dict;
                                // The entry for an href is created before any arcs are checked, so
                                // a concept can end up with an empty language map.
                                if (!Dts.DictLabels.TryGetValue(id_hrefLoc, out target_dict))
                                {
                                    target_dict = new Dictionary<string, Dictionary<string, string>>();
                                    Dts.DictLabels.Add(id_hrefLoc, target_dict);

                                }

                                string el_labelid = "";

                                // Locators with no outgoing labelArc are reported on the console
                                // and skipped.
                                if (!dict_from.TryGetValue(elLocLabel, out target_el))
                                {
                                    System.Console.WriteLine("нет для " + elLocLabel + " арок");

                                }
                                else
                                {


                                    foreach (var labelarc in target_el)
                                    {

                                        attr = labelarc.Attributes().ToList();


                                        // This is always true for arcs taken from dict_from under
                                        // this key; the check re-reads the from attribute.
                                        if (attr.FirstOrDefault(a => a.Name.LocalName == "from").Value == elLocLabel)
                                        {
                                            el_labelid = attr.FirstOrDefault(a => a.Name.LocalName == "to").Value;

                                            // target_el is reused here for the label list,
                                            // replacing the arc list being iterated. The foreach
                                            // keeps its own enumerator, so iteration over the arcs
                                            // still continues.
                                            if (!dict_to.TryGetValue(el_labelid, out target_el))
                                            {
                                                System.Console.WriteLine("нет для " + elLocLabel + " элементов " + el_labelid);

                                            }
                                            else
                                            {
                                                foreach (var elLabel in target_el)
                                                {
                                                    var attrLabel = elLabel.Attributes().ToList();
                                                    // Despite its name, xmllang holds the label's role,
                                                    // and it falls back to the standard label role when
                                                    // there is none. TextLang comes from the lang
                                                    // attribute, matched by local name, so xml:lang
                                                    // qualifies.
                                                    string xmllang = attrLabel.FirstOrDefault(a => a.Name.LocalName == "role")?.Value ?? "http://www.xbrl.org/2003/role/label";
                                                    string TextLang = attrLabel.FirstOrDefault(a => a.Name.LocalName == "lang").Value;

                                                    if (attrLabel.FirstOrDefault(a => a.Name.LocalName == "label").Value == el_labelid)
                                                    {

                                                        Dictionary<string, string> target_dict1;

                                                        if (!target_dict.TryGetValue(TextLang, out target_dict1))
                                                        {
                                                            target_dict1 = new Dictionary<string, string>();
                                                            target_dict.Add(TextLang, target_dict1);
                                                        }

                                                        // Empty texts are skipped. For a given href,
                                                        // language and role, the first non-empty text wins
                                                        // and later ones are only logged.
                                                        if (elLabel.Value != "")
                                                        {
                                                            if (!target_dict1.TryGetValue(xmllang, out string target_dict2))
                                                            {
                                                                target_dict1.Add(xmllang, elLabel.Value);
                                                            }
                                                            else
                                                            {
                                                                System.Console.WriteLine($"Dictionary Labels build exist: {id_hrefLoc}, {TextLang}, {xmllang},{elLabel.Value}");                                                           
                                                            }
                                                        }

                                                    }


                                                }
                                            }


                                        }
                                    }
                                }
                            }
                        }
                        // elLocLabel holds the last locator's label here. This message therefore
                        // appears when the final loc had an empty label, or when there were no
                        // locs, in which case id_hrefLoc is also empty.
                        if (string.IsNullOrEmpty(elLocLabel))
                        {
                            System.Console.WriteLine("Dictionary Labels build elLocLabel = " + id_hrefLoc);
                        }
                    }
                }

            }

            catch (System.Exception ex)
            {
                System.Console.WriteLine("Dictionary Labels build  err " + XlRole + "\n " + ex.Message);
            }
        }


        // The field is only used while reading; clearing it drops this object's own reference to
        // the root element.
        linkbaseElement = null;
    }

}
