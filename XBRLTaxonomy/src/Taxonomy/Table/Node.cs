/*
 * Builds the tree of structural nodes for a table definition and turns it into header rows.
 * CreateNode picks the open or closed factory by definition type, and closed nodes then follow
 * subtree arcs in the enclosing link, creating each child with the arc's order and this node as
 * parent. Every constructor registers the node with its parent, so the tree grows as nodes are
 * created. GetTMint walks the finished tree depth-first and appends one header cell per node to
 * the row for its depth, spanning the leaves below it.
 */
using XBRLTaxonomy.Utilities;
using XBRLTaxonomy.XML.xbrl_org_2014_table;
using XBRLTaxonomy.XML.xbrl_org_2014_table_model;
using static XBRLTaxonomy.Utilities.MyExtensions;

namespace XBRLTaxonomy.Taxonomy.Table
{
    /// <summary>
    /// Структурный нод 
    /// </summary>
    public class Node : IParentChild, IChildNodeOpenAspect
    {
        public IParentChild Parent { get; set; }
        /// <summary>
        /// Appends the child and points its Parent here; it does not take the child out of an
        /// earlier parent's Children list, so moving a node also needs RemoveChild on the old
        /// parent.
        /// </summary>
        public void AddChild (IParentChild newChild)
        {
            Children.Add (newChild);
            newChild.Parent = this;
        }
        public void RemoveChild (IParentChild newChild)
        {
            Children.Remove (newChild);
            newChild.Parent = null;
        }
        public List<IParentChild> Children { get; } = [];
        public string TagSelector { get; set; }
        public List<string> ExpressionIds { get; set; } = [];

        public List<Label> Labels { get; } = [];
        public List<string> Documentations { get; } = [];

        /// <summary>
        /// Sort key among siblings; being decimal, it lets merged children be slotted between
        /// whole-numbered siblings and rollup nodes sit at either extreme.
        /// </summary>
        public decimal Order { get; set; }

        public string IdNode { get; set; }
        /// <summary>
        /// Id of the parent when that parent is a Node; Table uses it to reattach aspect nodes of a
        /// later breakdown under the matching leaf of an earlier one.
        /// </summary>
        internal string IdParentNode { get; set; }

        public List<ConstraintSet> ConstraintSets { get; } = [];


        #region Реализация IChildNodeOpenAspect
        public string? ChildNodeOpenAspectName { get; set; }
        public AspectNode? ChildOpenAspectNode { get; set; }
        #endregion

        protected Node (IParentChild parent)
        {
            // Registration happens before any derived constructor runs, so the node is already in
            // its parent's Children while its own fields are still being filled; a null parent
            // leaves it detached.
            parent?.AddChild (this);
        }

        protected Node (TaxonomyXBRL taxonomy, DefinitionNodeType dn, Link tableEnclosingLink,
            IParentChild parent, decimal order) : this (parent)
        {
            TagSelector = dn.tagSelector;
            FillLabels (taxonomy, dn, tableEnclosingLink);
            Order = order;
            IdNode = dn.id;
            if (parent is Node parentNode)
            {
                IdParentNode = parentNode.IdNode;
            }
        }

        //Заполнение лэйблов и применения из тэксаномии и документации
        protected virtual void FillLabels (TaxonomyXBRL taxonomy, DefinitionNodeType dn,
            Link tableEnclosingLink)
        {
        }
        internal static Node? CreateNode (TaxonomyXBRL taxonomy, DefinitionNodeType dn,
            Link tableEnclosingLink,
            IParentChild parent, decimal order)
        {
            Node node;
            // Aspect definitions become open nodes with no subtree; closed definitions get their
            // subtree built after creation; any other definition type throws ArgumentException.
            switch (dn)
            {
                case AspectNodeType asp:
                    node = OpenNode.CreateNode (taxonomy, asp, tableEnclosingLink, parent, order);
                    break;
                case closedDefinitionNodetype cdn:
                    node = ClosedNode.CreateNode (taxonomy, cdn, tableEnclosingLink, parent, order);
                    node?.CreateSubtreeNodes (taxonomy, dn, tableEnclosingLink, parent);
                    break;
                default:
                    throw new ArgumentException ($"Создание структурного нода для типа \"{dn.GetType ()}\"не предусмотрено");
            }

            return node;
        }
        protected virtual void CreateSubtreeNodes (TaxonomyXBRL taxonomy, DefinitionNodeType dn, Link tableEnclosingLink,
            IParentChild parent)
        {
            // Arcs are taken in ascending Order, so children are created and appended in that
            // order; arcs with any arcrole other than subtree are ignored.
            foreach (var arc in taxonomy.GetArcByStartLabel (tableEnclosingLink, dn.label)
                .OrderBy (p => p.Order))
            {
                if (arc.Arcrole == TaxonomyXBRL.ARCROLE_SUBTREE)
                {
                    var child = (DefinitionNodeType)
                        ((taxonomy
                        .GetElementByLabelInsideLink (tableEnclosingLink, arc.To)
                        ?.FirstOrDefault ())
                        ?.ElementObject);

                    // The arc's Order becomes the child's Order, and this node, not the passed-in
                    // parent, becomes the child's parent.
                    var node = CreateNode (taxonomy, child, tableEnclosingLink, this, arc.Order);
                    // When the new child carries an open aspect node and this node is an abstract
                    // rule node, the child's constraint sets are also added to this node.
                    if (node != null && node.ChildOpenAspectNode != null)
                        if (this is SMRuleNode { Abstract: true } ownerSMRuleNode)
                        {
                            foreach (var constrset in node.ConstraintSets)
                            {
                                ConstraintSets.Add (constrset);
                            }
                        }
                }
            }
        }
        /// <summary>
        /// A node with no children spans 1, otherwise the sum of its children's spans; children
        /// with 1 and 3 leaves give a span of 4.
        /// </summary>
        internal int GetSpan (IParentChild startNode)
        {
            int res = 0;
            int cnt = startNode.Children.Count;
            if (cnt <= 0) return 1;
            for (int i = 0; i < cnt; i++)
            {
                res += GetSpan (startNode.Children[i]);
            }
            return res;
        }

        /// <summary>
        /// htArr needs a slot for every level the recursion reaches, or the indexing throws; the
        /// same array is filled and returned through each call.
        /// </summary>
        public virtual headertype[] GetTMint(IParentChild startNode, int level, headertype[] htArr)
        {
            Node node = startNode as Node;
            if (htArr[level] == null) htArr[level] = new headertype();
            // Cells already in this row are kept and the new cell is appended, so siblings visited
            // earlier stay to its left.
            var list = htArr[level].cell == null ? [] : htArr[level].cell.ToList();
            headerCelltype filter = new ()
            {
                label = node.Labels.GetTMLabels (),
                span = node.GetSpan (startNode).ToString (),
                tagSelector = TagSelector,
            };
            if(!string.IsNullOrEmpty(ChildNodeOpenAspectName))
                filter.childNodeOpenAspectName = ChildNodeOpenAspectName;
            filter.idOpenAspectNode = IdNode;
            var filterConstr = new List<constrainttype>();
            foreach (var item in node.ConstraintSets)
            {
                // Constraints from all sets are merged into one list; Union keeps each distinct
                // constraint once, in first-seen order.
                filterConstr = filterConstr.Union([.. item.Constraints]).ToList();
            }
            filter.constraint = [.. filterConstr];
            filter.rollup = false;
            if (startNode is ClosedNode { Rollup: var rollup })
                filter.rollup = rollup;
            if (startNode is OpenNode { EmptyNode: var emptyNode })
                filter.emptyNode = emptyNode;

            list.Add (filter);

            htArr[level].cell = [.. list];
            // Children go by ascending Order and each fills the next row down, so a node's cell is
            // added before any of its descendants' cells.
            foreach (var child in startNode.Children
                .Where (child => child is Node)
                .Select (child => child as Node)
                .OrderBy (p => p.Order))
            {
                htArr = child.GetTMint(child, level + 1, htArr);
            }
            return htArr;
        }
    }



    /// <summary>
    /// Открытый структурный нод 
    /// </summary>
    public class OpenNode : Node
    {
        protected OpenNode (IParentChild parent) : base (parent) { }
        protected OpenNode (TaxonomyXBRL taxonomy, AspectNodeType dn, Link tableEnclosingLink,
            IParentChild parent, decimal order, bool forDataEntry)
            : base (taxonomy, dn, tableEnclosingLink, parent, order)
        {
            ForDataEntry = forDataEntry;

        }
        public static OpenNode CreateNode (TaxonomyXBRL taxonomy, AspectNodeType dn,
                Link tableEnclosingLink, IParentChild parent, decimal order)
        {
            return AspectNode.CreateNode (taxonomy, dn, tableEnclosingLink,
                    parent, order, false);

        }
        /// <summary>
        /// Признак, что определенный для аспекта осевой структурный нод - пустой,
        /// т.е. не раскрывается
        /// </summary>
        public bool EmptyNode { get; private set; }

        /// <summary>
        /// Определенный для аспекта осевой структурный нод укзан как предназначенный
        /// для ввода данных.
        /// </summary>
        public bool ForDataEntry { get; protected set; }

        /// <summary>
        /// Создание нода-заменителя --> пустого ноад, не раскрывающегося.
        /// </summary>
        /// <returns></returns>
        public OpenNode CreateEmptyNode ()
        {
            // The placeholder becomes a child of this node through the base constructor and has no
            // labels, tag selector or constraint sets.
            return new OpenNode (this) { EmptyNode = true };
        }
        public static OpenNode CreateEmptyNode (IParentChild parent)
        {
            return new OpenNode (parent) { EmptyNode = true };
        }
    }

    /// <summary>
    /// Релационный структурный нод 
    /// </summary>
    public class RelationshipNode : ClosedNode
    {
        protected RelationshipNode (TaxonomyXBRL taxonomy, RelationshipNodeType dn, Link tableEnclosingLink,
            IParentChild parent, decimal order)
            : base (taxonomy, dn, tableEnclosingLink, parent, order)
        {
        }

        public static RelationshipNode CreateNode (TaxonomyXBRL taxonomy, RelationshipNodeType dn,
            Link tableEnclosingLink, IParentChild parent, decimal order)
        {
            // Only concept relationship definitions are handled; any other relationship type
            // throws ArgumentException.
            return dn switch
            {
                ConceptRelationshipNodeType cn => ConceptRelationshipNode
                .CreateNode (taxonomy, cn, tableEnclosingLink, parent, order),
                _ => throw new ArgumentException ($"Создание структурного нода для типа \"{dn.GetType ()}\"не предусмотрено"),
            };
        }
    }
}
