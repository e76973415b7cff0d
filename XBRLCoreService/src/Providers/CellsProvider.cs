using System.Text.RegularExpressions;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Storage;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Taxonomy;

namespace XBRLCoreService.Providers;

/// <summary>
/// Builds the cell templates of a table: one UniDataTemplate per row × column × z item taken by
/// TreeCellsIterator.GetLastLevelCells, keyed "{rowId}${columnId}${zId}" (z empty without a Z axis).
/// </summary>
internal sealed class CellsProvider
{
    private static readonly Regex AxisReference = new(@"Axis_(?<id>\d+)(?<rest>.*)$");

    private readonly ExportKeyProvider exportKeyProvider = new();
    private readonly ConstraintProvider constraintProvider = new();

    internal void PopulateCells(TreeBasedTable table)
    {
        var rows = TreeCellsIterator.GetLastLevelCells(table.Rows).ToList();
        var columns = TreeCellsIterator.GetLastLevelCells(table.Columns).ToList();
        var headersById = TreeCellsIterator.GetAllHeaderItems(table.Rows.Concat(table.Columns).Concat(table.ZAxies))
            .GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());

        foreach (var zAxis in TreeCellsIterator.GetLastLevelCells(table.ZAxies).DefaultIfEmpty(null))
        {
            foreach (var row in rows)
            {
                foreach (var column in columns)
                {
                    var headerItems = zAxis == null ? new[] { row, column } : new[] { row, column, zAxis };
                    var key = $"{row.Id}${column.Id}${zAxis?.Id}";
                    var models = headerItems.SelectMany(x => x.Concepts).ToList();
                    // Rows come first, so a concept on the row wins over one on the column.
                    var conceptModel = models.FirstOrDefault(x => x.IsConcept && !x.IsAbstract);
                    if (conceptModel == null)
                    {
                        continue;
                    }

                    var concept = TaxonomyReader.Taxonomy.GetConceptByName(conceptModel.FullName);
                    var template = new UniDataTemplate
                    {
                        Concept = AddNamespace(table, concept.Qname),
                        CellDataType = GetCellDataType(constraintProvider.GetInputType(concept)),
                        XbrlPeriodType = conceptModel.XbrlPeriod,
                        Tag = models.Select(x => x.Tag).FirstOrDefault(x => x != null),
                        ExportKey = exportKeyProvider.GenerateExportKey(table, row, column),
                        Label = TaxonomyReader.Taxonomy.GetConceptLabelByConceptName(conceptModel.FullName),
                    };

                    // A dimension given on more than one axis is taken once, in row, column, z order.
                    foreach (var model in models.Where(x => !x.IsConcept).GroupBy(x => x.FullName).Select(x => x.First()))
                    {
                        AddMember(table, template, model, headersById[model.HeaderItemId]);
                    }

                    table.UniDataTemplates.Values[key] = template;

                    if (concept is Concept { IsBlocked: true } || IsBlocked(row, column) || IsBlocked(column, row))
                    {
                        if (!row.DisabledCells.TryGetValue(column.Id, out var disabled))
                        {
                            row.DisabledCells[column.Id] = disabled = new HashSet<string>();
                        }

                        disabled.Add(zAxis?.Id ?? string.Empty);
                    }

                    AddHints(table, key, row, column);
                    AddHints(table, key, column, row);
                }
            }
        }
    }

    private void AddMember(TreeBasedTable table, UniDataTemplate template, ConceptModel model, HeaderItem origin)
    {
        var dimension = TaxonomyReader.Taxonomy.GetConceptByName(model.FullName);
        if (dimension == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(dimension.TypedDomainRef))
        {
            // Typed names are "prefix:local" (see CalculateIndicatorsService); an open node has no
            // value until the user enters one.
            var domain = TaxonomyReader.Taxonomy.GetElementByHref(dimension.TypedDomainRef).OfType<IConcept>().FirstOrDefault();
            var typedMember = new TMember
            {
                HeaderItemId = origin.Id,
                Dimension = new StorageXmlQualifiedName(AddNamespace(table, dimension.Qname), dimension.Qname.Namespace),
                Domain = domain != null
                    ? new StorageXmlQualifiedName(AddNamespace(table, domain.Qname), domain.Qname.Namespace)
                    : new StorageXmlQualifiedName(dimension.TypedDomainRef.GetDomain(), dimension.Qname.Namespace),
                Value = model.Aspect == model.FullName ? null : model.Aspect,
            };
            template.TypedMembers.Add(typedMember);
            if (origin.IsOpenNode)
            {
                table.HeaderIdsWithOpenMembers[origin.Id] = typedMember.Dimension.ToString();
            }

            return;
        }

        // An open axis with enumerated members carries the dimension's local name as its enum id;
        // its model names one of the members, which gives the members' namespace.
        var isOpen = origin.IsOpenNode && origin.Constraint?.EnumId == dimension.Qname.Name;
        var memberName = Utility.GetQname(model.Aspect ?? string.Empty);
        AddNamespace(table, memberName);
        AddNamespace(table, dimension.Qname);
        var member = new Member
        {
            HeaderItemId = origin.Id,
            Dimension = new StorageXmlQualifiedName(dimension.Qname),
            Value = new StorageXmlQualifiedName(isOpen ? string.Empty : memberName.GetNameWithPrefix(), memberName.Namespace),
        };
        template.ExplicitMembers.Add(member);
        if (isOpen)
        {
            table.HeaderIdsWithOpenMembers[origin.Id] = member.Dimension.ToString();
        }
    }

    /// <summary>
    /// Registers the prefix used in "prefix:local" names, so reports can declare it, and returns
    /// that name.
    /// </summary>
    private static string AddNamespace(TreeBasedTable table, System.Xml.XmlQualifiedName qname)
    {
        var name = qname.GetNameWithPrefix();
        var separator = name.IndexOf(':');
        if (separator > 0)
        {
            table.Namespaces.TryAdd(name[..separator], qname.Namespace);
        }

        return name;
    }

    /// <summary>
    /// "Axis_N" (or "Axis_N_Blocked") in the documentation of a header blocks its cells on the
    /// other axis header whose rc-code is N.
    /// </summary>
    private static bool IsBlocked(HeaderItem headerItem, HeaderItem other)
    {
        return !string.IsNullOrEmpty(other.RcCode)
            && headerItem.BlockedCells.Any(x => AxisReference.Match(x).Groups["id"].Value == other.RcCode);
    }

    /// <summary>
    /// Cell hints of a header ("N..." after "Hint_Axis_") go to the cell on the other axis header
    /// with rc-code N; a cell status marks every cell of the header.
    /// </summary>
    private static void AddHints(TreeBasedTable table, string key, HeaderItem headerItem, HeaderItem other)
    {
        var hints = headerItem.CellsHint
            .Select(x => AxisReference.Match("Axis_" + x))
            .Where(x => x.Success && x.Groups["id"].Value == other.RcCode)
            .Select(x => new HintItem(x.Groups["rest"].Value.TrimStart('_', ':', ' '), false))
            .Concat(headerItem.CellsStatus.Select(x => new HintItem(x, true)))
            .ToList();
        if (hints.Count == 0)
        {
            return;
        }

        if (!table.CellHints.TryGetValue(key, out var cellHints))
        {
            table.CellHints[key] = cellHints = new List<HintItem>();
        }

        cellHints.AddRange(hints.Where(x => !cellHints.Contains(x)));
    }

    private static CellDataType GetCellDataType(CellType inputType) => inputType switch
    {
        CellType.Monetary or CellType.NoDecimalsMonetary or CellType.NonNegativeMonetary or CellType.NonNegativeNoDecimalsMonetary => CellDataType.Monetary,
        CellType.Integer or CellType.NonNegativeInteger or CellType.PositiveInteger => CellDataType.Integer,
        CellType.Decimal => CellDataType.Decimal,
        _ => CellDataType.Other,
    };
}
