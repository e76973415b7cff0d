/*
 * Groups a table's breakdowns by axis and then merges breakdowns on the same axis that continue an
 * earlier one. The constructor follows table-breakdown arcs from the table element and builds one
 * Breakdown per arc on the axis that arc names. Only after that does it run the join, so every
 * breakdown exists before any is merged.
 */
using XBRLTaxonomy.XML.xbrl_org_2014_table;


namespace XBRLTaxonomy.Taxonomy.Table
{
    /// <summary>
    /// Таблица 
    /// </summary>
    public class Table : IParentChild
    {
        public IParentChild Parent { get; set; }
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

        private Dictionary<Axis, List<Breakdown>> bd;
        public Dictionary<Axis, List<Breakdown>> Bd
        {
            get
            {
                // Created on first access with empty lists for x, y and z, so any of the three
                // axes can be indexed without a key check.
                bd ??= new() { { Axis.x, [] }, { Axis.y, [] }, { Axis.z, [] } };
                return bd;
            }
        }

        public Table (TaxonomyXBRL taxonomy, tabletype tableItem, Link tableEnclosingLink)
        {
            foreach (var arc in taxonomy.GetArcByStartLabel (tableEnclosingLink, tableItem.label))
            {
                if (arc.Arcrole == TaxonomyXBRL.ARCROLE_TABLE_BREAKDOWN)
                {
                    if (arc.ElementObject is tableBreakdownArc brArc)
                    {
                        var labeledElement = taxonomy.GetElementByLabelInsideLink (tableEnclosingLink, arc.To)
                    .FirstOrDefault ();
                        // The arc's axis value selects the list, and the arc's Order is stored on
                        // the breakdown for the later join.
                        Bd[(Axis)brArc.axis].Add (new Breakdown (taxonomy, (breakdowntype)labeledElement.ElementObject,
                        labeledElement, tableEnclosingLink, brArc.axis, arc.Order, this));
                    }
                }
            }

            JoinBDsWithAspectNodes ();
        }

        /// <summary>
        /// Поиск листьев в детерминантах: структурные ноды из узлов Aspect в СМ
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private List<IParentChild> GetLeaves (IParentChild start)
        {
            // Returns the childless nodes under start in depth-first order; a start with no
            // children is its own only leaf.
            List<IParentChild> res = [];

            if (start.Children.Any ())
            {
                foreach (var item in start.Children)
                {
                    if (item.Children.Any ())
                    {
                        List<IParentChild> list = GetLeaves (item);
                        res.AddRange (list);
                    }
                    else
                    {
                        res.Add (item);
                    }
                }
            }
            else
            {
                res.Add (start);
            }
            return res;
        }

        /// <summary>
        /// Объединяем детерминанты, если данные брались из разных аспектов, но определены в одной ординате
        /// </summary>
        /// <remarks>
        /// Пример: Таблица X0100, ординаты X0æ/0010:0050
        /// </remarks>
        private void JoinBDsWithAspectNodes ()
        {
            foreach (var key in Bd.Keys) // x, y, z
            {
                // An axis with a single breakdown has nothing to join.
                if (Bd[key].Count > 1)
                {
                    List<Breakdown> breakdownFoDelete = [];

                    Breakdown? prevBd = null;
                    // The first breakdown by Order becomes the anchor and stays so; every later
                    // breakdown with an aspect child that has an IdParentNode is merged into it,
                    // and the others are left alone.
                    foreach (var item in Bd[key].OrderBy (p => p.Order))
                    {
                        if (prevBd is not null)
                        {
                            if (item.Children.FirstOrDefault (p => (p is AspectNode) && ((AspectNode)p)?.IdParentNode is not null)
                                is not null)
                            {
                                // ctdNodes is a deferred query, so each use recomputes the leaves
                                // of prevBd as they are at that moment.
                                var ctdNodes = GetLeaves (prevBd)
                       .Where (l => l is Node)
                       .Select (l => l as Node);

                                foreach (var item2 in item.Children.Where (c => c is AspectNode)
                                    .Select (c => c as AspectNode))
                                {
                                    var ctdNode1 = item2;
                                    // Each aspect node goes under the anchor leaf whose IdNode
                                    // equals its IdParentNode; with no match it is not attached.
                                    ctdNodes.FirstOrDefault (p => p.IdNode == ctdNode1.IdParentNode)
                                        ?.AddChild (ctdNode1);
                                }
                                foreach (var node in ctdNodes)
                                {
                                    node.ChildNodeOpenAspectName = item.ChildNodeOpenAspectName;
                                    node.ChildOpenAspectNode = item.ChildOpenAspectNode;
                                }

                                // When both carry an open aspect node, the later one is attached
                                // under every leaf of the anchor's.
                                if (prevBd.ChildOpenAspectNode is not null
                                && item.ChildOpenAspectNode is not null)
                                {
                                    var leaves = GetLeaves(prevBd.ChildOpenAspectNode);
                                    foreach (var item3 in leaves)
                                    {
                                        item3.AddChild(item.ChildOpenAspectNode);
                                    }
                                }

                                // Merged breakdowns are only collected here and are removed from
                                // the axis list after the loop.
                                breakdownFoDelete.Add (item);
                                prevBd.HeightBalanceing ();
                            }
                        }
                        else
                        {
                            prevBd = item;
                        }
                    }

                    foreach (var itemDel in breakdownFoDelete)
                    {
                        Bd[key].Remove (itemDel);
                    }
                }
            }
        }
    }
}
