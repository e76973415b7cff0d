/*
 * Finds which entry point an XBRL instance references. It streams the document only as far as the
 * first link:schemaRef element and returns that element's xlink:href. The single shared Instance
 * keeps no state between calls.
 */
using System.Xml;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Чтение точки входа (link:schemaRef/@xlink:href) из экземпляра XBRL
/// </summary>
public sealed class EntryPointReader
{
    private const string LinkNamespace = "http://www.xbrl.org/2003/linkbase";
    private const string XLinkNamespace = "http://www.w3.org/1999/xlink";

    public static EntryPointReader Instance { get; } = new();

    private EntryPointReader() { }

    /// <summary>
    /// Поток не закрывается; null, если schemaRef нет.
    /// </summary>
    public string ReadEntryPointNameFromReport(Stream report)
    {
        // CloseInput false leaves the caller's stream open after the reader is disposed; DTDs are
        // skipped instead of raising an error.
        using var reader = XmlReader.Create(report, new XmlReaderSettings { CloseInput = false, DtdProcessing = DtdProcessing.Ignore });
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "schemaRef" && reader.NamespaceURI == LinkNamespace)
                return reader.GetAttribute("href", XLinkNamespace);
        }
        return null;
    }
}
