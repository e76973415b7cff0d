using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.Mappers;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Taxonomy.Aspect;
using XBRLTaxonomy.Taxonomy.Table;

namespace XBRLCoreService.Providers;

/// <summary>
/// Fills a header item from the aspects of its node: the concept models (concept and dimension
/// members), the input constraint of the concept and the period expressions.
/// </summary>
internal sealed class ConstraintProvider
{
    /// <summary>
    /// Concept models keep the naming of HeaderItemsProvider: FullName is the concept or dimension
    /// QName as "namespace:local", Aspect the member (or the concept as "prefix:local"), Tag the
    /// node's tag selector. Period expressions carry the tag of their rule set.
    /// </summary>
    internal void Provide(TreeBasedTable table, Node node, HeaderItem headerItem)
    {
        foreach (var constraintSet in node.ConstraintSets)
        {
            foreach (var aspect in constraintSet.Aspects)
            {
                switch (aspect)
                {
                    case AspectConcept { Qname: not null } aspectConcept:
                        var concept = TaxonomyReader.Taxonomy.GetConceptByQname(aspectConcept.Qname);
                        headerItem.Concepts.Add(new ConceptModel(concept.Qname.GetNameWithPrefix(), concept.Qname.ToString(),
                            concept.Abstract, (XbrlPeriodType)concept.PeriodType, node.TagSelector, true) { HeaderItemId = headerItem.Id });
                        headerItem.Constraint = new Constraint
                        {
                            NativeType = concept.Type?.Name,
                            ExtensionListName = concept.ExtensionListName,
                            EnumId = (concept.EnumDomain ?? concept.Enum2Domain)?.Name,
                            InputType = GetInputType(concept),
                            Restrictions = new Dictionary<string, string>(concept.SimpleRestrictions),
                        };
                        PopulateExternalDictionaries(table, headerItem, concept);
                        if (concept is Concept { HasCalculated: true })
                        {
                            table.Constraint.HasCalculated = true;
                        }
                        break;
                    case AspectExplicitDimension explicitDimension when explicitDimension.Value != null:
                        // Members are never the cell's concept, so they are always abstract here.
                        var member = explicitDimension.Value[0].Value;
                        var memberConcept = TaxonomyReader.Taxonomy.GetConceptByName(member);
                        headerItem.Concepts.Add(new ConceptModel(member, explicitDimension.Name, headerItem.Id, true,
                            (XbrlPeriodType)(memberConcept?.PeriodType ?? default), node.TagSelector));
                        break;
                    case AspectTypedDimension typedDimension when typedDimension.Value != null:
                        headerItem.Concepts.Add(new ConceptModel(typedDimension.Value[0].InnerText, typedDimension.Name, headerItem.Id, true,
                            default, node.TagSelector));
                        break;
                    case AspectPeriod { Instant: not null } instant:
                        headerItem.PeriodExpressions.Add(new PeriodExpressions(instant.Instant.Id, constraintSet.Tag));
                        break;
                    case AspectPeriod { Duration: not null } duration:
                        headerItem.PeriodExpressions.Add(new PeriodExpressions(duration.Duration.StartId, duration.Duration.EndId, constraintSet.Tag));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Input type by the enumeration links and the XML Schema type of the concept (the "ItemType"
    /// suffix of XBRL item types is ignored); anything else is a string.
    /// </summary>
    internal CellType GetInputType(IConcept? concept)
    {
        if (concept == null)
        {
            return CellType.String;
        }

        var type = concept.Type?.Name ?? string.Empty;
        if (concept.EnumLinkrole != null)
        {
            return CellType.Enum;
        }

        if (concept.Enum2Linkrole != null)
        {
            return type.StartsWith("enumerationSet") ? CellType.Enum2Set : CellType.Enum2Item;
        }

        return (type.EndsWith("ItemType") ? type[..^"ItemType".Length] : type) switch
        {
            "monetary" => CellType.Monetary,
            "noDecimalsMonetary" => CellType.NoDecimalsMonetary,
            "nonNegativeMonetary" => CellType.NonNegativeMonetary,
            "nonNegativeNoDecimalsMonetary" => CellType.NonNegativeNoDecimalsMonetary,
            "integer" or "int" or "long" or "short" or "byte" or "negativeInteger" or "nonPositiveInteger" => CellType.Integer,
            "nonNegativeInteger" or "unsignedInt" or "unsignedLong" or "unsignedShort" or "unsignedByte" => CellType.NonNegativeInteger,
            "positiveInteger" => CellType.PositiveInteger,
            "decimal" or "float" or "double" or "pure" or "shares" or "percent" => CellType.Decimal,
            "date" => CellType.Date,
            "dateTime" => CellType.DateTime,
            "boolean" => CellType.Boolean,
            _ => CellType.String,
        };
    }

    /// <summary>
    /// A concept listed in the global reference index takes its external dictionary: the table keeps
    /// one entry per list name, and the header refers to it by that name.
    /// </summary>
    internal void PopulateExternalDictionaries(TreeBasedTable table, HeaderItem headerItem, IConcept concept)
    {
        var references = TaxonomyReader.Taxonomy.GlobalExternalReferencesByConceptName;
        foreach (var name in new[] { concept.Qname.GetNameWithPrefix(), concept.Name, concept.Qname.ToString() })
        {
            if (name != null && references.TryGetValue(name, out var reference))
            {
                table.ExternalReferences.TryAdd(reference.ExtList, ExternalReferenceMapper.MapToExternalReferenceDTO(reference));
                headerItem.ExternalReference = reference.ExtList;
                return;
            }
        }
    }
}
