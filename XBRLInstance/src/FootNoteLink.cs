/*
 * XmlSerializer reads and writes an XBRL footnoteLink through this class, passing all its child
 * elements through AllObjs. On write, AllObjs emits the locators, then the footnotes, then the
 * arcs. On read, it sorts each element by its xlink:type and then points every item back at this
 * link, which lets the arcs and locators resolve their labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;

namespace XBRLInstance.Footnotelink;

[Serializable]
[XmlRoot(ElementName = "footnoteLink", Namespace = "http://www.xbrl.org/2003/linkbase")]
public class FootNoteLink
{
	[XmlAttribute(AttributeName = "type", Namespace = "http://www.w3.org/1999/xlink")]
	public string Type { get; set; } = "extended";

	[XmlAttribute(AttributeName = "role", Namespace = "http://www.w3.org/1999/xlink")]
	public string Role { get; set; } = "http://www.xbrl.org/2003/role/link";

	[XmlIgnore]
	public ObservableCollection<Loc> Locators { get; set; } = new ObservableCollection<Loc>();

	[XmlIgnore]
	public ObservableCollection<FootNote> FootNotes { get; set; } = new ObservableCollection<FootNote>();

	[XmlIgnore]
	public ObservableCollection<FootNoteArc> FootNoteArcs { get; set; } = new ObservableCollection<FootNoteArc>();

	[XmlAnyElement]
	public XmlElement[] AllObjs
	{
		get
		{
			List<XmlElement> list = new List<XmlElement>();
			if (Locators != null)
			{
				foreach (Loc locator in Locators)
				{
					list.Add(locator.ToXmlElement());
				}
			}

			if (FootNotes != null)
			{
				foreach (FootNote footNote in FootNotes)
				{
					list.Add(footNote.ToXmlElement());
				}
			}

			if (FootNoteArcs != null)
			{
				foreach (FootNoteArc footNoteArc in FootNoteArcs)
				{
					list.Add(footNoteArc.ToXmlElement());
				}
			}

			return list.ToArray();
		}
		set
		{
			// A null array leaves the existing collections untouched.
			if (value == null)
			{
				return;
			}

			XmlElement[] array = value;
			// Items are appended, not replaced, so assigning the setter twice duplicates every
			// entry.
			foreach (XmlElement xmlElement in array)
			{
				string attribute = xmlElement.GetAttribute("type", "http://www.w3.org/1999/xlink");
				// The inverted checks route "locator" to Locators, "resource" to FootNotes and
				// "arc" to FootNoteArcs. Any other type, or a missing one, falls through and the
				// element is dropped.
				if (!(attribute == "locator"))
				{
					if (!(attribute == "resource"))
					{
						if (attribute == "arc")
						{
							FootNoteArcs.Add(FootNoteArc.FromXmlElement(xmlElement));
						}

						continue;
					}

					FootNotes.Add(FootNote.FromXmlElement(xmlElement));
				}
				else
				{
					Locators.Add(Loc.FromXmlElement(xmlElement));
				}
			}

			// Back-references are set only after every element is read, so each arc can find
			// locators and footnotes that appear later in the array. The loops also cover items
			// that were already present before the assignment.
			foreach (Loc locator in Locators)
			{
				locator.FootNoteLink = this;
			}

			foreach (FootNote footNote in FootNotes)
			{
				footNote.FootNoteLink = this;
			}

			foreach (FootNoteArc footNoteArc in FootNoteArcs)
			{
				footNoteArc.FootNoteLink = this;
			}
		}
	}
}
