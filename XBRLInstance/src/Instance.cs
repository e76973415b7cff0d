using System.Collections.Generic;
using System.Xml;
using XBRLInstance.Footnotelink;

namespace XBRLInstance;

/// <summary>
/// XBRL instance document: contexts, units and facts are sets with value equality, so equal
/// objects are kept once.
/// </summary>
public class Instance
{
	public SchemaReference SchemaReference { get; set; }

	public XmlNamespaceManager Namespaces { get; } = new XmlNamespaceManager(new NameTable());

	public HashSet<Context> Contexts { get; } = new HashSet<Context>();

	public HashSet<Unit> Units { get; } = new HashSet<Unit>();

	public HashSet<Fact> Facts { get; } = new HashSet<Fact>();

	public List<FootNoteLink> FootNoteLinks { get; } = new List<FootNoteLink>();

	/// <summary>
	/// Contexts by id, including the ids of loaded contexts merged into an equal one; contexts
	/// added to Contexts later are picked up on the next read.
	/// </summary>
	public Dictionary<string, Context> ContextsById
	{
		get
		{
			if (syncedCount != Contexts.Count)
			{
				foreach (Context context in Contexts)
				{
					contextsById.TryAdd(context.Id, context);
				}

				syncedCount = Contexts.Count;
			}

			return contextsById;
		}
	}

	internal void AddContext(Context context)
	{
		string id = context.Id;
		if (!Contexts.Add(context))
		{
			Contexts.TryGetValue(context, out context);
		}

		contextsById[id] = context;
	}

	private readonly Dictionary<string, Context> contextsById = new Dictionary<string, Context>();

	private int syncedCount;
}

public record SchemaReference(string Href);
