/*
 * Implements a concept-label lookup for XPath evaluation: it resolves a prefixed concept name
 * against the DTS and returns the concept's label as an atomic string. It returns an empty
 * sequence when the arguments, the name, the concept or the language argument is missing. Labels
 * come from the first source available: the taxonomy info by full href, else the cached DictLabels
 * by schema#id, language and role, else a scan of the label links in the DTS linkbase documents.
 * Apart from a role missing in the cache, a search that finds nothing returns an atomic empty
 * string rather than an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Taxonomy;
using XPathParser.Api;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Functions
{
    public static class ConceptLabelXfiCallCommon
    {
        /// <summary>
        /// Arguments are read by position: 0 is the concept QName, 1 the role, 2 the label role or
        /// language switch, 3 the language; indexes 2 and 3 are treated as empty when absent.
        /// </summary>
        public static XdmValue Call(XdmValue[] arguments, DTS dts)
        {
            if (arguments.Any())
            {
                string name = "";

                if (arguments[0] is XdmAtomicValue atomicValue)
                {
                    name = atomicValue.StringValue;
                }
                else if (arguments[0] is XdmNode nodeValue)
                {
                    name = nodeValue.StringValue;
                }
                // Only the first two parts are used, so "p:c" gives prefix "p" and name "c"; a
                // name without a colon yields an empty sequence.
                string[] startname_array = name.Split(':');
                if (startname_array.Length < 2)
                {
                    return XdmEmptySequence.Instance;
                }

                // The prefix is resolved through the namespace bindings of the instance document.
                string namespace_bit = dts.InstanceXbrlDoc.NamespaceManager.LookupNamespace(startname_array[0]);
                string token_bit = startname_array[1];
                Concept? concept = dts.GetConceptByName(namespace_bit, token_bit);
                if (concept == null)
                {
                    return XdmEmptySequence.Instance;
                }

                // Reduces a path such as "a/b/x.xsd" to "x.xsd"; a name without a slash is kept
                // as it is.
                int last_of = concept.FileName.LastIndexOf("/");
                string schema = concept.FileName;
                if (last_of >= 0)
                {
                    schema = concept.FileName.Substring(last_of + 1, concept.FileName.Length - last_of - 1);
                }
                string elId = concept.Id;
                string result = "";

                bool roleSpecified = arguments[1].Any();
                bool langSpecified = arguments.Length > 2 && arguments[2].Any();
                // The language argument is required: fewer than four arguments, or an empty fourth
                // one, gives an empty sequence before any label is looked up.
                if (arguments.Length < 4 || !arguments[3].Any())
                {
                    return XdmEmptySequence.Instance;
                }

                string uri_role = roleSpecified ? arguments[1].ToString() : "";
                // Argument 2 holds a label role; later it is compared with a label element's role
                // attribute, not its label attribute.
                string label = langSpecified ? arguments[2].ToString() : "";
                string lang = arguments[3].ToString();

                // For FileName "dir/co.xsd" and id "c1" this key is "co.xsd#c1"; an empty schema
                // leaves just the id.
                string hrefId = "";
                if (schema != "")
                {
                    hrefId = schema + "#" + elId;
                }
                else
                {
                    hrefId = elId;
                }

                //FInd label for concept in cached DictLabels
                Dictionary<string, Dictionary<string, string>> dict_langtoconceptlabelDictionary = null;

                if (dts.TaxonomyInfo != null)
                {
                    // The taxonomy keys labels by the concept's full href: its file path, "#" and
                    // the id.
                    string findHref = concept.FileName + "#" + elId;
                    // This path uses neither the role nor the language: the first label listed for
                    // the href is taken, and if none is listed the result stays empty.
                    List<string> elements = dts.TaxonomyInfo.GetConceptLabelByHref(findHref);
                    if (elements.Any())
                    {
                        result = elements.FirstOrDefault();
                    }
                }
                else if (dts.DictLabels.TryGetValue(hrefId, out dict_langtoconceptlabelDictionary))
                {
                    // When the language is empty, the cache falls back to the "ru" entry.
                    if (lang == "")
                    {
                        lang = "ru";
                    }
                    Dictionary<string, string> dict_conceptlabelDictionary;
                    // A language missing from the cache leaves the result empty, so an atomic
                    // empty string is returned rather than an empty sequence.
                    if (dict_langtoconceptlabelDictionary.TryGetValue(lang, out dict_conceptlabelDictionary))
                    {
                        if (label == "")
                        {
                            if (dict_conceptlabelDictionary.Any())
                            {
                                // With no role asked for, the first entry in the dictionary's
                                // enumeration order is taken.
                                result = dict_conceptlabelDictionary.First().Value;
                            }
                        }
                        else
                        {
                            // A missing role yields an empty sequence.
                            if (!dict_conceptlabelDictionary.TryGetValue(label, out result))
                            {
                                return XdmEmptySequence.Instance;
                            }
                        }
                    }
                }
                else
                {
                    foreach (LinkbaseDocument LinkbaseDocument in dts.LinkbaseDocuments)
                    {
                        // Only the first labelLink child of each document's root element is
                        // searched; later labelLink elements in the same document are not visited.
                        XElement? linkbase = LinkbaseDocument.ThisXDocument.Elements().FirstOrDefault();
                        XElement? xElement = linkbase?.Elements().FirstOrDefault(el => el.Name.LocalName == "labelLink");
                        if (xElement != null && xElement.Name.LocalName == "labelLink")
                        {
                            // For each link element, determine which links match the desired role
                            XAttribute? linkRole = xElement.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "role");
                            // A link is skipped only when a non-empty role was passed and the
                            // link's role differs; otherwise it is searched.
                            if (roleSpecified && !string.IsNullOrEmpty(uri_role) && linkRole.Value != uri_role)
                                continue;

                            // if it has a matching role, get all the labels inside the link
                            List<XElement> linkChildren = xElement.Elements().ToList();
                            List<XElement> locElements = linkChildren.Where(el => el.Name.LocalName == "loc").ToList();

                            string hrefLabel = "";
                            // For example, with schema "co.xsd" and id "c1", an href of
                            // "../co.xsd#c1" matches, since dropping "#c1" leaves "../co.xsd",
                            // whose last path segment is "co.xsd".
                            foreach (XElement locElement in locElements)
                            {
                                // If this loc points to the concept, get the label
                                List<XAttribute> locAttributes = locElement.Attributes().ToList();
                                // Matching by the schema file name of the href and its exact id
                                // fragment, so relative paths and full URLs are accepted.
                                if (locAttributes.FirstOrDefault(a => a.Name.LocalName == "href" && a.Value.EndsWith("#" + elId) && a.Value.Substring(0, a.Value.Length - elId.Length - 1).Split('/').Last() == schema) != null)
                                {
                                    // The loc's label attribute is the key that the from
                                    // attributes of labelArc elements refer to.
                                    hrefLabel = locAttributes.FirstOrDefault(a => a.Name.LocalName == "label").Value;
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(hrefLabel))
                            {
                                IEnumerable<XElement> idlabelElements = linkChildren.Where(el => el.Name.LocalName == "labelArc");
                                List<XElement> labelElements = linkChildren.Where(el => el.Name.LocalName == "label").ToList();
                                string to = "";
                                foreach (XElement idlabelElement in idlabelElements)
                                {
                                    // Check whether the referenced href id on the label matches the loc label text
                                    List<XAttribute> hrefAttributes = idlabelElement.Attributes().ToList();
                                    // Arcs are followed in document order; each arc that starts at
                                    // the concept's loc points, through its to attribute, at one
                                    // or more label elements.
                                    if (hrefAttributes.FirstOrDefault(a => a.Name.LocalName == "from").Value == hrefLabel)
                                    {
                                        to = hrefAttributes.FirstOrDefault(a => a.Name.LocalName == "to").Value;

                                        // For each label element, check if it is the label we need
                                        foreach (XElement labelElement in labelElements)
                                        {
                                            // Check whether the referenced href id on the label
                                            // matches the id attribute on the label element
                                            List<XAttribute> labelAttributes = labelElement.Attributes().ToList();
                                            XAttribute? roleAttribute = labelAttributes.FirstOrDefault(a => a.Name.LocalName == "role");
                                            XAttribute? langAttribute = labelAttributes.FirstOrDefault(a => a.Name.LocalName == "lang");
                                            if (labelAttributes.FirstOrDefault(a => a.Name.LocalName == "label").Value != to)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                // The role test passes when argument 2 is absent or
                                                // empty, or when the label element's role equals it;
                                                // the language must then match exactly.
                                                if (!langSpecified || string.IsNullOrEmpty(label) || (roleAttribute != null && roleAttribute.Value == label))
                                                {
                                                    if (langAttribute != null && langAttribute.Value == lang)
                                                    {
                                                        result = labelElement.Value;
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                        // Each break carries the first match outward, ending the
                                        // arc loop here and the document loop below, so the
                                        // earliest matching label in linkbase order wins.
                                        if (!string.IsNullOrEmpty(result))
                                            break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(result))
                                    break;
                            }
                        }
                    }
                }
                // This is reached with the result still empty when no source held a label, which
                // gives an empty atomic string.
                return new XdmAtomicValue(result);
            }
            // An empty argument array gives an empty sequence.
            return XdmEmptySequence.Instance;
        }
    }
    class XfiException : Exception
    {
        public XfiException(string Message) : base(Message) { }
        public XfiException(string Message, Exception Inner) : base(Message, Inner) { }
    }
}
