/*
 * Builds the header-item tree for one table axis from taxonomy breakdown nodes. CreateHeaderItems
 * walks each breakdown of the axis. For every attach point returned by the tree-cell iterator, it
 * adds items made by ProcessNode for ordinary nodes and by ProcessOpenNode for open aspect nodes;
 * the two methods call each other recursively down the node tree. While the tree is built, items
 * get export ids, constraints, hints and inherited concepts, and the shared table gains enum
 * lists, namespaces and the row rc-code flag. HasOpen reports whether the last CreateHeaderItems
 * call met any open aspect node.
 */
using System.Text.RegularExpressions;
using XBRLCoreDomain.Table;
using CellItem = XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Taxonomy.Aspect;
using XBRLTaxonomy.Taxonomy.Table;

namespace XBRLCoreService.Providers;

internal sealed class HeaderItemsProvider
{
    private readonly ExportKeyProvider exportKeyProvider = new();
    private readonly ConstraintProvider constraintProvider = new();
    private readonly EnumProvider enumProvider = new();

    internal bool HasOpen { get; private set; }

    internal IEnumerable<HeaderItem> CreateHeaderItems(Dictionary<Axis, List<Breakdown>> axisData, Axis axis, TreeBasedTable table)
    {
        // Reset on every call, because ProcessOpenNode only ever sets it to true.
        HasOpen = false;
        var headerItems = new List<HeaderItem>();
        foreach (var breakdown in axisData[axis])
        {
            // The pairs are materialized with ToList before anything is added, so the adds below
            // do not run while the iterator's source is being enumerated. Each pair gives a parent
            // item and the list that receives its new children.
            foreach (var (headerItem, headerItemsSource) in TreeCellsIterator.GetLastHeaderItemsSource(headerItems).ToList())
            {
                var counter = 0;
                HeaderItem? openNodeItem = null;

                if (breakdown.ChildOpenAspectNode != null)
                {
                    // Example: with three children that all come after the open node, the open
                    // item gets order 1 and the children get 2, 3 and 4. If any child comes first,
                    // the children get 1 to 3 and the open item gets 4 and is appended after them.
                    if (breakdown.Children.Cast<Node>().All(x => x.Order > breakdown.ChildOpenAspectNode.Order))
                    {
                        openNodeItem = ProcessOpenNode(breakdown.ChildOpenAspectNode, axis, headerItem, table, ++counter);
                        headerItemsSource.Add(openNodeItem);
                    }
                    else
                    {
                        openNodeItem = ProcessOpenNode(breakdown.ChildOpenAspectNode, axis, headerItem, table, breakdown.Children.Count + 1);
                    }
                }

                foreach (var node in breakdown.Children.Cast<Node>())
                {
                    // The parent is marked abstract once it receives ordinary children, which
                    // makes MergeConstraintFromParent hand all of its concepts down to them. An
                    // open node built above was merged before this flag changed.
                    if (IsMiddleChild(headerItem))
                    {
                        headerItem.IsAbstract = true;
                    }

                    headerItemsSource.Add(ProcessNode(node, axis, headerItem, table, ++counter));
                }

                // With no children, All is true on an empty sequence, so the first branch already
                // added the item with order 1, which equals Count + 1. The Count != 0 test keeps
                // it from being added a second time.
                if (openNodeItem != null && openNodeItem.Order == breakdown.Children.Count + 1 && breakdown.Children.Count != 0)
                {
                    headerItemsSource.Add(openNodeItem);
                }
            }
        }

        return headerItems;
    }

    /// <summary>
    /// True whenever there is a parent, that is, when the new items sit below an existing header
    /// item.
    /// </summary>
    private bool IsMiddleChild(HeaderItem? parent)
    {
        return parent != null;
    }

    /// <summary>
    /// Builds one item and then, depth first, its children. The item's id, constraints and merged
    /// concepts are finished before any child is built, so each child inherits from an already
    /// merged parent.
    /// </summary>
    private HeaderItem ProcessNode(Node node, Axis axis, HeaderItem? parent, TreeBasedTable table, int order)
    {
        // The label joins role-less label values with ", ". RcCode joins the rc-code role labels.
        // BlockedCells keeps documentation strings that contain Axis_ followed by digits anywhere,
        // for example "Axis_3" or "Axis_12_Blocked".
        HeaderItem headerItem = (HeaderItem)HeaderItem.Build
            .Id(Guid.NewGuid())
            .Label(string.Join(", ", node.Labels.Where(p => string.IsNullOrEmpty(p.Role)).Select(x => x.Value)).Trim())
            .IsAbstract((node as SMRuleNode)?.Abstract ?? false)
            .ExpressionIds(node.ExpressionIds)
            .RcCode(string.Join(", ", node.Labels.Where(p => p.Role == "http://www.eurofiling.info/xbrl/role/rc-code").Select(x => x.Value)))
            .Order(order)
            .Parent(parent)
            .BlockedCells(node.Documentations.Where(d => new Regex(@"Axis_(?<id>\d+)(_Blocked)?").IsMatch(d)));

        // The flag is read when Y-axis export ids are built, so it only changes them if X-axis
        // items of the same table were built first.
        if (axis == Axis.X && !string.IsNullOrEmpty(headerItem.RcCode))
        {
            table.Constraint.HasRowRcCode = true;
        }

        if (node.Documentations.Count > 0)
        {
            AddHintsAndStatusInHeaderItem(headerItem, node.Documentations);
        }

        CalculateExportKeyIfNeed(axis, table, headerItem);
        constraintProvider.Provide(table, node, headerItem);
        MergeConstraintFromParent(headerItem, parent);

        // TryAdd keeps the first list registered under a key, so a later field with the same enum
        // key does not replace it.
        if (headerItem.Constraint?.EnumId != null)
        {
            // Enum2 item and set inputs request the Enum2 form of the list from the enum provider.
            var isEnum2Input = headerItem.Constraint.InputType is CellItem.CellType.Enum2Item or CellItem.CellType.Enum2Set;
            var (enumItems, namespaces) = enumProvider.GetFieldEnumItems(headerItem.Concept.FullName, isEnum2Input);
            table.Enums.TryAdd(enumItems.Key, enumItems.Value);
            table.Namespaces.Merge(namespaces);
        }

        // Child numbering restarts at 1. An open aspect child takes order 1, and node children
        // follow from 2.
        order = 0;
        if (node.ChildOpenAspectNode != null)
        {
            headerItem.Children.Add(ProcessOpenNode(node.ChildOpenAspectNode, axis, headerItem, table, ++order));
        }

        // Children that are not Node, or that have an empty IdNode, are skipped and take no order
        // number.
        foreach (var node1 in node.Children.Where(x => x is Node n && !string.IsNullOrEmpty(n.IdNode)).Cast<Node>())
        {
            headerItem.Children.Add(ProcessNode(node1, axis, headerItem, table, ++order));
        }

        return headerItem;
    }

    /// <summary>
    /// Only items with expression ids get an export key, which replaces their Guid. X-axis items
    /// get C_&lt;short role name&gt;:0:&lt;nesting&gt; and Y-axis items get C_&lt;short role
    /// name&gt;:&lt;nesting&gt;:0. On the Y axis the nesting part also depends on the row rc-code
    /// flag. Items on other axes keep their Guid.
    /// </summary>
    private void CalculateExportKeyIfNeed(Axis axis, TreeBasedTable table, HeaderItem headerItem)
    {
        if (headerItem.ExpressionIds.Count != 0)
        {
            if (axis == Axis.X)
            {
                headerItem.Id = $"C_{table.Role.Name.GetShortRoleName()}:0:{exportKeyProvider.OrderNesting(headerItem, false)}";
            }
            else if (axis == Axis.Y)
            {
                headerItem.Id = $"C_{table.Role.Name.GetShortRoleName()}:{exportKeyProvider.OrderNesting(headerItem, table.Constraint.HasRowRcCode)}:0";
            }
        }
    }

    /// <summary>
    /// A known concept with no typed domain becomes an enumerated axis, and one with a typed domain
    /// gets a typed constraint. In both cases explicit-dimension aspects are added as concepts and
    /// parent concepts are merged. The period aspect gets only a date-time constraint. Any other
    /// unknown aspect gets no constraint and no merge.
    /// </summary>
    private HeaderItem ProcessOpenNode(AspectNode aspectNode, Axis axis, HeaderItem parent, TreeBasedTable table, int order)
    {
        HasOpen = true;

        var openNodeConcept = TaxonomyReader.Taxonomy.GetConceptByName(aspectNode.AspectName);
        var headerItem = (HeaderItem)HeaderItem.Build
            .Id(Guid.NewGuid())
            .IsOpenNode(true)
            .Label(TaxonomyReader.Taxonomy.GetConceptLabelByConceptName(aspectNode.AspectName).Trim())
            .Order(order)
            .Parent(parent);

        if (openNodeConcept != null)
        {
            if (IsOpenAxisWithEnumValues(openNodeConcept))
            {
                headerItem.Constraint = new()
                {
                    InputType = CellItem.CellType.Enum,
                    EnumId = openNodeConcept.Qname.Name
                };

                // The enum id returned here becomes the concept model's first argument, where the
                // typed path uses the aspect name.
                var (openAxisEnum, enumId) = enumProvider.GetAxisEnumItems(openNodeConcept, aspectNode.Filters, table.Role.Name);
                table.Enums.TryAdd(openAxisEnum.Key, openAxisEnum.Value);
                var conceptModel = new ConceptModel(enumId, aspectNode.AspectName, headerItem.Id, true, (XBRLCoreDomain.Period.XbrlPeriodType)openNodeConcept.PeriodType);
                headerItem.Concepts.Add(conceptModel);
            }
            else
            {
                // The typed domain is resolved by href to its first IConcept. If none is found,
                // the native type stays null and the restrictions start empty.
                var domainRefItem = (IConcept?)TaxonomyReader.Taxonomy.GetElementByHref(openNodeConcept.TypedDomainRef).FirstOrDefault(x => x is IConcept);
                // Input type is Default when the concept names an extension list; otherwise it is
                // derived from the domain item. Restrictions are copied into a new dictionary, so
                // the Adds below leave the domain item's own restrictions unchanged. Add throws if
                // the concept repeats a key already copied from the domain.
                headerItem.Constraint = new()
                {
                    NativeType = domainRefItem?.Type.Name,
                    ExtensionListName = openNodeConcept.ExtensionListName,
                    InputType = string.IsNullOrEmpty(openNodeConcept.ExtensionListName) ? constraintProvider.GetInputType(domainRefItem) : CellItem.CellType.Default,
                    Restrictions = domainRefItem?.SimpleRestrictions.ToDictionary(x => x.Key, x => x.Value) ?? new(),
                };
                foreach (var restriction in openNodeConcept.SimpleRestrictions)
                {
                    headerItem.Constraint.Restrictions.Add(restriction.Key, restriction.Value);
                }

                constraintProvider.PopulateExternalDictionaries(table, headerItem, openNodeConcept);

                var conceptModel = new ConceptModel(aspectNode.AspectName, aspectNode.AspectName, headerItem.Id, true, (XBRLCoreDomain.Period.XbrlPeriodType)openNodeConcept.PeriodType);
                headerItem.Concepts.Add(conceptModel);
            }

            foreach (var constraintSet in aspectNode.ConstraintSets)
            {
                foreach (var aspect in constraintSet.Aspects)
                {
                    var castAspect = aspect as AspectExplicitDimension;
                    if (castAspect != null)
                    {
                        // Only explicit-dimension aspects are used, and only their first value;
                        // that value's concept supplies the abstract flag and the period type.
                        // Other aspect kinds are ignored.
                        var aspectConcept = TaxonomyReader.Taxonomy.GetConceptByName(castAspect.Value[0].Value);
                        var cm = new ConceptModel(castAspect.Value[0].Value, castAspect.Name, headerItem.Id, aspectConcept.Abstract, (XBRLCoreDomain.Period.XbrlPeriodType)aspectConcept.PeriodType, aspectNode.TagSelector);
                        headerItem.Concepts.Add(cm);
                    }
                }
            }

            MergeConstraintFromParent(headerItem, parent);
        }
        else if (aspectNode.AspectName == "period")
        {
            headerItem.Constraint = new()
            {
                InputType = CellItem.CellType.DateTime
            };
        }

        order = 0;
        // Unlike ProcessNode, every child is kept here: aspect children recurse as open nodes and
        // all others as ordinary nodes, numbered from 1.
        foreach (var node in aspectNode.Children.Cast<Node>())
        {
            HeaderItem hi;
            if (node is AspectNode an)
            {
                hi = ProcessOpenNode(an, axis, headerItem, table, ++order);
            }
            else
            {
                hi = ProcessNode(node, axis, headerItem, table, ++order);
            }

            headerItem.Children.Add(hi);
        }

        return headerItem;
    }

    /// <summary>
    /// An open axis without a typed domain reference is treated as enumerated.
    /// </summary>
    private bool IsOpenAxisWithEnumValues(IConcept openNodeConcept)
    {
        return string.IsNullOrEmpty(openNodeConcept.TypedDomainRef);
    }

    /// <summary> Наследование concept-ов от родительских элементов </summary>
    private void MergeConstraintFromParent(HeaderItem headerItem, HeaderItem? parent)
    {
        // A child that already carries a concept under a non-abstract parent takes only the
        // parent's non-concept aspects, so it keeps its own concept. Otherwise, including under an
        // abstract parent, it takes them all. UnionWith skips entries already present, and period
        // expressions are unioned without duplicates.
        if (parent != null)
        {
            if (parent.IsAbstract == false && headerItem.Concepts.Any(x => x.IsConcept))
            {
                headerItem.Concepts.UnionWith(parent.Concepts.Where(x => x.IsConcept == false)); //наследование aspects из предков
            }
            else
            {
                headerItem.Concepts.UnionWith(parent.Concepts); //наследование всех aspects из предков
            }

            headerItem.PeriodExpressions = headerItem.PeriodExpressions.Union(parent.PeriodExpressions).ToList(); //наследование PeriodExpression из предков
        }
    }

    /// <summary>
    /// Example: "Hint_Axis_12" has Axis_ at index 5, so "12" goes to CellsHint, while "Hint_text"
    /// puts "text" into HeaderHint. A Status string that mentions Axis adds a cell status;
    /// otherwise it adds a header hint flagged as status. Strings with any other prefix are
    /// ignored.
    /// </summary>
    private void AddHintsAndStatusInHeaderItem(HeaderItem headerItem, List<string> documentations)
    {
        foreach (var doc in documentations)
        {
            if (doc.StartsWith("Hint_"))
            {
                if (doc.IndexOf("Axis_") > 0)
                {
                    headerItem.CellsHint.Add(doc[(doc.IndexOf("Axis_") + 5)..]);
                }
                else
                {
                    headerItem.HeaderHint.Add(new HintItem(doc[5..], false));
                }
            }
            else if (doc.StartsWith("Status"))
            {
                if (doc.IndexOf("Axis") > 0)
                {
                    headerItem.CellsStatus.Add("Status");
                }
                else
                {
                    headerItem.HeaderHint.Add(new HintItem("Status", true));
                }
            }
        }
    }
}
