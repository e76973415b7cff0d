using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XBRLInstance;

/// <summary>
/// Equality ignores Id and Number: contexts with the same entity, period and scenario members
/// are equal; a missing scenario equals an empty one.
/// </summary>
public class Context
{
	public string Id { get; set; }

	public int Number { get; set; }

	public Entity Entity { get; set; }

	public Period Period { get; set; }

	public Scenario Scenario { get; set; }

	public override bool Equals(object obj)
	{
		return obj is Context other && Equals(Entity, other.Entity) && Equals(Period, other.Period) && Equals(Scenario ?? empty, other.Scenario ?? empty);
	}

	public override int GetHashCode() => HashCode.Combine(Entity, Period, Scenario ?? empty);

	private static readonly Scenario empty = new Scenario();
}

public record Entity
{
	public Entity(string identifierURI, string identifier)
	{
		IdentifierURI = identifierURI;
		Identifier = identifier;
	}

	public string IdentifierURI { get; set; }

	public string Identifier { get; set; }
}

/// <summary>
/// A default date means absent: an instant period has only Instant, a duration only StartDate and EndDate.
/// </summary>
public record Period
{
	public Period()
	{
	}

	public Period(DateTime instant)
	{
		Instant = instant;
	}

	public Period(DateTime start, DateTime end)
	{
		StartDate = start;
		EndDate = end;
	}

	public DateTime Instant { get; set; }

	public DateTime StartDate { get; set; }

	public DateTime EndDate { get; set; }
}

/// <summary>
/// Members are compared as sets, whatever their order.
/// </summary>
public class Scenario
{
	public List<ExplicitMember> ExplicitMembers { get; set; } = new List<ExplicitMember>();

	public List<TypedMember> TypedMembers { get; set; } = new List<TypedMember>();

	public override bool Equals(object obj)
	{
		return obj is Scenario other && Same(ExplicitMembers, other.ExplicitMembers) && Same(TypedMembers, other.TypedMembers);
	}

	public override int GetHashCode()
	{
		return ExplicitMembers.Aggregate(0, (h, m) => h + m.GetHashCode()) ^ TypedMembers.Aggregate(0, (h, m) => h + m.GetHashCode());
	}

	private static bool Same<T>(List<T> a, List<T> b) => a.Count == b.Count && a.All(b.Contains);
}

/// <summary>
/// Dimension and Value hold local names with their namespaces.
/// </summary>
public record ExplicitMember(XmlQualifiedName Dimension, XmlQualifiedName Value);

/// <summary>
/// Dimension and Domain names keep their prefix ("prefix:local").
/// </summary>
public record TypedMember(XmlQualifiedName Dimension, XmlQualifiedName Domain, string Value);
