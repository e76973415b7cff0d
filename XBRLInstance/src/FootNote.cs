/*
 * Converts a footnote between its properties and a link:footnote element with xlink label, role
 * and xml:lang. Elements are created in one shared static document.
 */
using System.Xml;

namespace XBRLInstance.Footnotelink;

public class FootNote
{
	public string Label { get; set; }

	public string Role { get; set; } = "http://www.xbrl.org/2003/role/footnote";

	public string Lang { get; set; }

	public string Text { get; set; }

	public FootNoteLink FootNoteLink { get; set; }

	public XmlElement ToXmlElement()
	{
		XmlElement xmlElement = doc.CreateElement("link", "footnote", "http://www.xbrl.org/2003/linkbase");
		xmlElement.SetAttribute("type", "http://www.w3.org/1999/xlink", "resource");
		xmlElement.SetAttribute("label", "http://www.w3.org/1999/xlink", Label);
		xmlElement.SetAttribute("role", "http://www.w3.org/1999/xlink", Role);
		xmlElement.SetAttribute("lang", "http://www.w3.org/XML/1998/namespace", Lang);
		// A null Text gives an empty element.
		xmlElement.InnerText = Text ?? string.Empty;
		return xmlElement;
	}

	/// <summary>
	/// Missing attributes give empty strings, replacing the default Role; FootNoteLink is left
	/// unset.
	/// </summary>
	public static FootNote FromXmlElement(XmlElement element)
	{
		return new FootNote
		{
			Label = element.GetAttribute("label", "http://www.w3.org/1999/xlink"),
			Role = element.GetAttribute("role", "http://www.w3.org/1999/xlink"),
			Lang = element.GetAttribute("lang", "http://www.w3.org/XML/1998/namespace"),
			Text = element.InnerText
		};
	}

	private static readonly XmlDocument doc = new XmlDocument();
}
