/*
 * A locator that points at a fact by id. It writes a link:loc element whose xlink:href is the id
 * prefixed with "#", and on reading it removes that prefix. For example, href "#f1" becomes Id
 * "f1" and is written back as "#f1".
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XBRLInstance.Footnotelink;

public class Loc
{
	[XmlElement(ElementName = "hRef")]
	public string Id { get; set; }

	public string Label { get; set; }

	public XmlElement ToXmlElement()
	{
		XmlElement xmlElement = doc.CreateElement("link", "loc", "http://www.xbrl.org/2003/linkbase");
		xmlElement.SetAttribute("type", "http://www.w3.org/1999/xlink", "locator");
		xmlElement.SetAttribute("href", "http://www.w3.org/1999/xlink", "#" + Id);
		xmlElement.SetAttribute("label", "http://www.w3.org/1999/xlink", Label);
		return xmlElement;
	}

	public static Loc FromXmlElement(XmlElement element)
	{
		Loc loc = new Loc
		{
			Label = element.GetAttribute("label", "http://www.w3.org/1999/xlink"),
			Id = element.GetAttribute("href", "http://www.w3.org/1999/xlink")
		};
		// GetAttribute yields an empty string for a missing href, so this check never sees null.
		// Only one leading "#" is stripped, and an href without "#" is kept as is.
		if (loc.Id.StartsWith("#"))
		{
			loc.Id = loc.Id[1..];
		}

		return loc;
	}

	public List<FootNote> FootNotes
	{
		get
		{
			List<FootNote> result = null;
			// Returns null when there is no parent link or when either of its collections is null.
			// It returns an empty list when no arc starts at this Label. The join emits one entry
			// per matching arc and footnote pair, so a footnote reached by two arcs appears twice.
			if (FootNoteLink is { FootNoteArcs: not null, FootNotes: not null })
			{
				result = (from f1 in FootNoteLink.FootNoteArcs
					where f1.LocLabel == Label
					join f2 in FootNoteLink.FootNotes on f1.FootnoteLabel equals f2.Label
					select f2).ToList();
			}

			return result;
		}
	}
	public FootNoteLink FootNoteLink { get; set; }

	private static readonly XmlDocument doc = new XmlDocument();
}
