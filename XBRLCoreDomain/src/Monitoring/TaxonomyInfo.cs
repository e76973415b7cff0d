/*
 * Immutable pair of taxonomy version and entry point.
 */
namespace XBRLCoreDomain.Monitoring;

public record TaxonomyInfo(string Version, string EntryPoint);
