/*
 * String and list helpers for parsing XBRL expressions and qualified names, plus conversion of
 * labels to table-model label types.
 */
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using XBRLTaxonomy.Taxonomy.Table;
using XBRLTaxonomy.XML.xbrl_org_2014_table_model;

namespace XBRLTaxonomy.Utilities;

public static class MyExtensions
{
    /// <summary>
    /// Collects the distinct names that follow each $, allowing hyphens and colons after a first
    /// word, so $a:b + $c - $a:b yields a:b and c.
    /// </summary>
    public static List<string> GetVaribles(this string expression)
    {
        return new Regex(@"(?<=\$)(\w+\-*\:*\w*)")
                                  .Matches(expression)
                                  .OfType<Match>()
                                  .Select(m => m.Value)
                                  .Distinct().ToList();
    }
    /// <summary>
    /// Results are cached per input string for the life of the process.
    /// </summary>
    static readonly Dictionary<string, string> localNameCache = new();
    public static string GetLocalName(this string valueQN)
    {
        if (!localNameCache.TryGetValue(valueQN, out var localName))
        {
            var ss = valueQN.Split(':');
            // Takes the text after the last colon and trims it, so " ns:item " gives item; without
            // a colon the whole string is trimmed.
            localName = ss.Length > 1 ? ss[^1].Trim() : valueQN.Trim();
            localNameCache.TryAdd(valueQN, localName);
        }
        return localName;
    }
    public static string GetPrefix(this string qname)
    {
        var split = qname.Split(':');
        // Returns everything before the last colon, so a:b:c gives a:b; with no colon it returns
        // an empty string.
        return split.Length > 1 ? qname.Substring(0, qname.Length - split[^1].Length - 1) : "";
    }
    public static labeltype[] GetTMLabels(this List<Label> list)
    {
        return list.Select(lab => new labeltype { Value = lab.Value, Role = lab.Role, source = (labelSourcetype)lab.Source })
                   .ToArray();
    }

    public static XmlQualifiedName GetQname(this string aspectNameString)
    {
        XmlQualifiedName qname;
        // The part before the last colon is passed as the namespace exactly as written, so p:x
        // gives name x with namespace p, not a resolved URI.
        if (!string.IsNullOrEmpty(aspectNameString) && aspectNameString.Contains(':'))
        {
            var ss = aspectNameString.Split(':');
            var name = ss[^1];
            var ns = aspectNameString.Substring(0, aspectNameString.Length - name.Length - 1);
            qname = new XmlQualifiedName(name, ns);
        }
        else
        {
            qname = new XmlQualifiedName(aspectNameString);
        }

        return qname;
    }

}
