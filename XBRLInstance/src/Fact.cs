using System;
using System.Xml;

namespace XBRLInstance;

/// <summary>
/// Metric.Name is the prefixed concept name ("prefix:local"). Equality is by context and concept,
/// not by value.
/// </summary>
public class Fact
{
	public Fact(string contextRef, string concept, string value, string ns)
		: this(contextRef, concept, null, null, null, value, ns)
	{
	}

	public Fact(string contextRef, string concept, string unitRef, string decimals, string precision, string value, string ns)
	{
		ContextRef = contextRef;
		Metric = new XmlQualifiedName(concept, ns);
		UnitRef = unitRef;
		Decimals = decimals;
		Precision = precision;
		Value = value;
	}

	public string Id { get; set; }

	public string ContextRef { get; set; }

	public XmlQualifiedName Metric { get; set; }

	public string UnitRef { get; set; }

	public string Decimals { get; set; }

	public string Precision { get; set; }

	public string Value { get; set; }

	public override bool Equals(object obj) => obj is Fact other && ContextRef == other.ContextRef && Equals(Metric, other.Metric);

	public override int GetHashCode() => HashCode.Combine(ContextRef, Metric);
}

/// <summary>
/// A unit with a single measure, e.g. "iso4217:RUB"; also read by XmlSerializer.
/// </summary>
public record Unit
{
	public Unit()
	{
	}

	public Unit(string id, string measure)
	{
		Id = id;
		Measure = measure;
	}

	public string Id { get; set; }

	public string Measure { get; set; }
}
