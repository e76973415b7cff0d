/*
 * Reads an XBRL instance by walking the root's child elements one by one, turning each into an
 * XmlElement and sorting it into schema reference, context, unit, footnote link or fact. Facts are
 * held back until every element is read, then moved to the ids of the contexts kept after equal
 * contexts were merged. Writing goes the other way in a fixed order: namespace declarations,
 * schemaRef, contexts, units, facts, footnote links. QName helpers resolve prefixes against the
 * element first and the root declarations second, and on save declare any prefix that is not yet
 * in scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using XBRLInstance.Footnotelink;

namespace XBRLInstance.Factory;

/// <summary>
/// Reads and writes XBRL 2.1 instance documents.
/// </summary>
public class InstanceProvider
{
	private const string Xbrli = "http://www.xbrl.org/2003/instance";
	private const string Link = "http://www.xbrl.org/2003/linkbase";
	private const string XLink = "http://www.w3.org/1999/xlink";
	private const string Xbrldi = "http://xbrl.org/2006/xbrldi";
	private const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";

	/// <summary>
	/// Each of these is declared on save only when the instance binds neither its prefix nor its
	/// URI.
	/// </summary>
	private static readonly (string Prefix, string Uri)[] required =
	{
		("xbrli", Xbrli), ("link", Link), ("xlink", XLink), ("xbrldi", Xbrldi), ("xsi", Xsi), ("iso4217", "http://www.xbrl.org/2003/iso4217")
	};

	/// <summary>
	/// Top-level elements are read one at a time; the stream is left open.
	/// </summary>
	public Instance LoadFromStream(Stream stream)
	{
		Instance instance = new Instance();
		List<Fact> facts = new List<Fact>();
		XmlDocument doc = new XmlDocument();
		using XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true });
		reader.MoveToContent();
		// For "xmlns:p" the prefix is the attribute's local name; a bare "xmlns" declares the
		// default namespace under the empty prefix.
		for (bool next = reader.MoveToFirstAttribute(); next; next = reader.MoveToNextAttribute())
		{
			if (reader.NamespaceURI == "http://www.w3.org/2000/xmlns/" && reader.LocalName != "xml")
			{
				instance.Namespaces.AddNamespace(reader.Prefix == "xmlns" ? reader.LocalName : string.Empty, reader.Value);
			}
		}

		// Back on the root element after its attributes, so IsEmptyElement and Read act on the
		// root itself.
		reader.MoveToElement();
		if (reader.IsEmptyElement)
		{
			return instance;
		}

		reader.Read();
		while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement)
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				reader.Read();
				continue;
			}

			// ReadNode consumes the whole subtree and leaves the reader on the following node, so
			// this branch needs no Read of its own.
			XmlElement e = (XmlElement)doc.ReadNode(reader);
			switch (e.LocalName)
			{
				case "schemaRef" when e.NamespaceURI == Link:
					instance.SchemaReference = new SchemaReference(e.GetAttribute("href", XLink));
					break;
				case "context" when e.NamespaceURI == Xbrli:
					instance.AddContext(ReadContext(instance, e));
					break;
				case "unit" when e.NamespaceURI == Xbrli:
					instance.Units.Add(new Unit(e.GetAttribute("id"), e.GetElementsByTagName("measure", Xbrli).Item(0)?.InnerText.Trim()));
					break;
				case "footnoteLink" when e.NamespaceURI == Link:
					FootNoteLink link = new FootNoteLink { Role = e.GetAttribute("role", XLink) };
					link.AllObjs = e.ChildNodes.OfType<XmlElement>().ToArray();
					instance.FootNoteLinks.Add(link);
					break;
				default:
					// Any other element with a contextRef is a fact; elements without one are
					// dropped.
					if (e.HasAttribute("contextRef"))
					{
						// xsi:nil="true" gives a null Value, which SaveToStream writes back as
						// nil; Attribute keeps a missing attribute null rather than empty.
						facts.Add(new Fact(e.GetAttribute("contextRef"), PrefixedName(instance, e), Attribute(e, "unitRef"), Attribute(e, "decimals"),
							Attribute(e, "precision"), e.GetAttribute("nil", Xsi) == "true" ? null : e.InnerText, e.NamespaceURI) { Id = Attribute(e, "id") });
					}

					break;
			}
		}

		// Facts of a context merged into an equal one are moved to the kept context's id.
		foreach (Fact fact in facts)
		{
			// Example: contexts c1 and c2 are equal, so c2 maps to the kept c1 and a fact on c2
			// becomes a fact on c1. Facts is a set keyed by context and concept, so a fact that
			// then repeats one already added is not added again. An unknown contextRef is left as
			// it is.
			if (instance.ContextsById.TryGetValue(fact.ContextRef, out Context context))
			{
				fact.ContextRef = context.Id;
			}

			instance.Facts.Add(fact);
		}

		return instance;
	}

	/// <summary>
	/// Returns a new stream positioned at its start.
	/// </summary>
	public Stream SaveToStream(Instance instance)
	{
		// The caller owns the returned stream.
		MemoryStream stream = new MemoryStream();
		// No byte order mark. The writer does not close the stream, so it can be rewound after the
		// using block.
		using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
		{
			w.WriteStartDocument();
			w.WriteStartElement("xbrli", "xbrl", Xbrli);
			foreach (string prefix in instance.Namespaces)
			{
				string uri = instance.Namespaces.LookupNamespace(prefix);
				// The namespace manager also lists the reserved xml and xmlns prefixes. An xbrli
				// prefix bound to another URI is skipped because the root already binds xbrli.
				if (prefix is "xml" or "xmlns" || string.IsNullOrEmpty(uri) || prefix == "xbrli" && uri != Xbrli)
				{
					continue;
				}

				if (prefix.Length == 0)
				{
					w.WriteAttributeString("xmlns", uri);
				}
				else
				{
					w.WriteAttributeString("xmlns", prefix, null, uri);
				}
			}

			// Example: with no iso4217 prefix and no prefix for its URI, xmlns:iso4217 is added.
			foreach ((string prefix, string uri) in required.Where(r => instance.Namespaces.LookupPrefix(r.Uri) == null && instance.Namespaces.LookupNamespace(r.Prefix) == null))
			{
				w.WriteAttributeString("xmlns", prefix, null, uri);
			}

			w.WriteStartElement("schemaRef", Link);
			w.WriteAttributeString("type", XLink, "simple");
			w.WriteAttributeString("href", XLink, instance.SchemaReference?.Href);
			w.WriteEndElement();
			foreach (Context context in instance.Contexts)
			{
				WriteContext(w, context);
			}

			foreach (Unit unit in instance.Units)
			{
				w.WriteStartElement("unit", Xbrli);
				w.WriteAttributeString("id", unit.Id);
				w.WriteElementString("measure", Xbrli, unit.Measure);
				w.WriteEndElement();
			}

			foreach (Fact fact in instance.Facts)
			{
				// Metric.Name holds "prefix:local"; WriteStartElement splits it.
				WriteStartElement(w, fact.Metric);
				w.WriteAttributeString("contextRef", fact.ContextRef);
				// Null or empty attributes are omitted.
				foreach ((string name, string value) in new[] { ("id", fact.Id), ("unitRef", fact.UnitRef), ("decimals", fact.Decimals), ("precision", fact.Precision) })
				{
					if (!string.IsNullOrEmpty(value))
					{
						w.WriteAttributeString(name, value);
					}
				}

				// A null Value becomes xsi:nil; an empty string gives an empty element instead.
				if (fact.Value == null)
				{
					w.WriteAttributeString("nil", Xsi, "true");
				}
				else
				{
					w.WriteString(fact.Value);
				}

				w.WriteEndElement();
			}

			foreach (FootNoteLink link in instance.FootNoteLinks)
			{
				w.WriteStartElement("footnoteLink", Link);
				w.WriteAttributeString("type", XLink, link.Type);
				w.WriteAttributeString("role", XLink, link.Role);
				// The children read by LoadFromStream are copied back unchanged.
				foreach (XmlElement element in link.AllObjs)
				{
					element.WriteTo(w);
				}

				w.WriteEndElement();
			}

			w.WriteEndElement();
		}

		stream.Position = 0;
		return stream;
	}

	/// <summary>
	/// GetElementsByTagName searches all descendants. In the scenario only xbrldi children are
	/// read.
	/// </summary>
	private static Context ReadContext(Instance instance, XmlElement e)
	{
		XmlElement identifier = (XmlElement)e.GetElementsByTagName("identifier", Xbrli).Item(0);
		Context context = new Context
		{
			Id = e.GetAttribute("id"),
			Entity = new Entity(identifier?.GetAttribute("scheme"), identifier?.InnerText.Trim()),
			Period = new Period { Instant = ReadDate(e, "instant"), StartDate = ReadDate(e, "startDate"), EndDate = ReadDate(e, "endDate") }
		};
		if (e.GetElementsByTagName("scenario", Xbrli).Item(0) is XmlElement scenario)
		{
			context.Scenario = new Scenario();
			foreach (XmlElement member in scenario.ChildNodes.OfType<XmlElement>().Where(m => m.NamespaceURI == Xbrldi))
			{
				string dimension = member.GetAttribute("dimension");
				if (member.LocalName == "explicitMember")
				{
					// Explicit member names lose their prefix and keep only the namespace; typed
					// dimensions keep "prefix:local".
					context.Scenario.ExplicitMembers.Add(new ExplicitMember(ResolveQName(instance, member, dimension, false), ResolveQName(instance, member, member.InnerText.Trim(), false)));
				}
				else if (member.LocalName == "typedMember")
				{
					XmlElement domain = member.ChildNodes.OfType<XmlElement>().FirstOrDefault();
					context.Scenario.TypedMembers.Add(new TypedMember(ResolveQName(instance, member, dimension, true),
						domain == null ? null : new XmlQualifiedName(PrefixedName(instance, domain), domain.NamespaceURI), domain?.InnerText));
				}
			}
		}

		return context;
	}

	private static DateTime ReadDate(XmlElement e, string name)
	{
		XmlNode node = e.GetElementsByTagName(name, Xbrli).Item(0);
		// Unspecified mode keeps the written time without time zone conversion.
		return node == null ? default : XmlConvert.ToDateTime(node.InnerText.Trim(), XmlDateTimeSerializationMode.Unspecified);
	}

	/// <summary>
	/// Returns null when the attribute is absent, where GetAttribute would return an empty string.
	/// </summary>
	private static string Attribute(XmlElement e, string name) => e.GetAttributeNode(name)?.Value;

	/// <summary>
	/// Resolves the prefix of a QName value against the element, then against the root declarations.
	/// </summary>
	private static XmlQualifiedName ResolveQName(Instance instance, XmlElement e, string qname, bool keepPrefix)
	{
		// Example: "dim" has no colon, so index is -1, the prefix is empty and qname[0..] keeps
		// the whole name.
		int index = qname.IndexOf(':');
		string prefix = index < 0 ? string.Empty : qname[..index];
		string ns = e.GetNamespaceOfPrefix(prefix);
		if (string.IsNullOrEmpty(ns))
		{
			// Falls back to the root declarations, and to an empty namespace when neither binds
			// the prefix.
			ns = instance.Namespaces.LookupNamespace(prefix) ?? string.Empty;
		}

		return new XmlQualifiedName(keepPrefix ? qname : qname[(index + 1)..], ns);
	}

	private static string PrefixedName(Instance instance, XmlElement e)
	{
		// Without a prefix of its own or a declared one, only the local name is returned.
		string prefix = e.Prefix.Length > 0 ? e.Prefix : instance.Namespaces.LookupPrefix(e.NamespaceURI);
		return string.IsNullOrEmpty(prefix) ? e.LocalName : prefix + ":" + e.LocalName;
	}

	private static void WriteContext(XmlWriter w, Context context)
	{
		w.WriteStartElement("context", Xbrli);
		w.WriteAttributeString("id", context.Id);
		w.WriteStartElement("entity", Xbrli);
		w.WriteStartElement("identifier", Xbrli);
		w.WriteAttributeString("scheme", context.Entity?.IdentifierURI);
		w.WriteString(context.Entity?.Identifier);
		w.WriteEndElement();
		w.WriteEndElement();
		w.WriteStartElement("period", Xbrli);
		// A null Period is written as forever.
		Period period = context.Period ?? new Period();
		// Instant takes precedence; a duration is written when either bound is set, both dates
		// then.
		if (period.Instant != default)
		{
			WriteDate(w, "instant", period.Instant);
		}
		else if (period.StartDate != default || period.EndDate != default)
		{
			WriteDate(w, "startDate", period.StartDate);
			WriteDate(w, "endDate", period.EndDate);
		}
		else
		{
			w.WriteElementString("forever", Xbrli, string.Empty);
		}

		w.WriteEndElement();
		// A scenario with no members is not written, which matches Context treating a missing and
		// an empty scenario as equal.
		if (context.Scenario is { } scenario && scenario.ExplicitMembers.Count + scenario.TypedMembers.Count > 0)
		{
			w.WriteStartElement("scenario", Xbrli);
			foreach (ExplicitMember member in scenario.ExplicitMembers)
			{
				w.WriteStartElement("explicitMember", Xbrldi);
				// Both QNames are resolved before the attribute and text are written, because
				// QNameText may add xmlns attributes, which must precede the element's content.
				string dimension = QNameText(w, member.Dimension);
				string value = QNameText(w, member.Value);
				w.WriteAttributeString("dimension", dimension);
				w.WriteString(value);
				w.WriteEndElement();
			}

			foreach (TypedMember member in scenario.TypedMembers)
			{
				w.WriteStartElement("typedMember", Xbrldi);
				w.WriteAttributeString("dimension", QNameText(w, member.Dimension));
				WriteStartElement(w, member.Domain);
				w.WriteString(member.Value);
				w.WriteEndElement();
				w.WriteEndElement();
			}

			w.WriteEndElement();
		}

		w.WriteEndElement();
	}

	private static void WriteDate(XmlWriter w, string name, DateTime date)
	{
		// Midnight is written as a date only; other times to whole seconds, dropping any
		// fractions.
		w.WriteElementString(name, Xbrli, date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss"));
	}

	private static void WriteStartElement(XmlWriter w, XmlQualifiedName name)
	{
		int index = name.Name.IndexOf(':');
		// A null prefix lets the writer use a prefix already bound to the namespace.
		w.WriteStartElement(index < 0 ? null : name.Name[..index], name.Name[(index + 1)..], name.Namespace);
	}

	/// <summary>
	/// Text of a QName value; a prefix not bound to the name's namespace in scope is declared on
	/// the current element (the last segment of the namespace when the name has no prefix).
	/// </summary>
	private static string QNameText(XmlWriter w, XmlQualifiedName name)
	{
		int index = name.Name.IndexOf(':');
		// Example: name "m1" in ".../dims/ns" with nothing in scope gets prefix "ns".
		string prefix = index >= 0 ? name.Name[..index] : w.LookupPrefix(name.Namespace) ?? name.Namespace[(name.Namespace.LastIndexOf('/') + 1)..];
		// A declaration is written only when the prefix is not already bound to this namespace in
		// scope.
		if (w.LookupPrefix(name.Namespace) != prefix)
		{
			w.WriteAttributeString("xmlns", prefix, null, name.Namespace);
		}

		// An empty prefix comes from a name without a colon whose namespace is the default one;
		// the bare name is returned.
		return prefix.Length == 0 ? name.Name : prefix + ":" + name.Name[(index + 1)..];
	}
}
