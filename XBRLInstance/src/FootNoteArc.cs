/*
 * Converts a footnote arc between its link:footnoteArc XML element and an object that holds the
 * arc's xlink "from" and "to" labels. The LocObj and FootNoteObj getters find the locator and
 * footnote with those labels in the owning FootNoteLink, so they only resolve once that link has
 * been set.
 */
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XBRLInstance.Footnotelink;

public class FootNoteArc
{
	[XmlIgnore]
	public string FootnoteLabel { get; set; }

	[XmlIgnore]
	public string LocLabel { get; set; }

	public XmlElement ToXmlElement()
	{
		XmlElement xmlElement = doc.CreateElement("link", "footnoteArc", "http://www.xbrl.org/2003/linkbase");
		xmlElement.SetAttribute("type", "http://www.w3.org/1999/xlink", "arc");
		xmlElement.SetAttribute("arcrole", "http://www.w3.org/1999/xlink", "http://www.xbrl.org/2003/arcrole/fact-footnote");
		xmlElement.SetAttribute("to", "http://www.w3.org/1999/xlink", FootnoteLabel);
		xmlElement.SetAttribute("from", "http://www.w3.org/1999/xlink", LocLabel);
		return xmlElement;
	}

	public static FootNoteArc FromXmlElement(XmlElement element)
	{
		return new FootNoteArc
		{
			FootnoteLabel = element.GetAttribute("to", "http://www.w3.org/1999/xlink"),
			LocLabel = element.GetAttribute("from", "http://www.w3.org/1999/xlink")
		};
	}

	public Loc LocObj
	{
		get
		{
			// The lookup runs only while the cache is null and a parent link with locators exists.
			// A miss stays null, so later reads retry, but a hit is kept even if LocLabel changes
			// afterwards.
			if (locObj == null && FootNoteLink != null && FootNoteLink.Locators != null)
			{
				locObj = FootNoteLink.Locators.FirstOrDefault((Loc f) => f.Label == LocLabel);
			}

			return locObj;
		}
		set
		{
			locObj = value;
		}
	}

	public FootNote FootNoteObj
	{
		get
		{
			// Same caching rule as LocObj: it retries while unresolved and stays fixed after the
			// first match.
			if (footNoteObj == null && FootNoteLink != null && FootNoteLink.FootNotes != null)
			{
				footNoteObj = FootNoteLink.FootNotes.FirstOrDefault((FootNote f) => f.Label == FootnoteLabel);
			}

			return footNoteObj;
		}
		set
		{
			footNoteObj = value;
		}
	}

	private Loc locObj;

	private FootNote footNoteObj;

	public FootNoteLink FootNoteLink { get; set; }

	/// <summary>
	/// Every element is created by this shared document, so callers must import the returned
	/// element before appending it to a different XmlDocument.
	/// </summary>
	private static readonly XmlDocument doc = new XmlDocument();
}
