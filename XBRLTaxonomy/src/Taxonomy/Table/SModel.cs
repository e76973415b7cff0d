/*
 * Builds the structural model for one role: every table element found in the role's links becomes
 * a TableSet registered as a child of the model, and a role with no tables throws RoleException.
 * GetListOpenAspectNodes then searches the resulting tree for open aspect nodes.
 */
using XBRLTaxonomy.Exceptions;
using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table
{
    /// <summary>
    /// Структурная модель словаря
    /// </summary>
    public class SModel : IParentChild
    {
        private readonly List<TableSet> tableSets = [];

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

        public SModel (TaxonomyXBRL taxonomy, string roleUri)
        {
            var taxonomyLinks = taxonomy.GetTaxonomyLinkByRole (roleUri);
            var children = taxonomy.FindElementsOfType<tabletype> (taxonomyLinks);
            if (!children.Any ())
            {
                throw new RoleException ("Не найдена роль " + roleUri);
            }

            foreach (var child in children)
            {
                // Item1 is the table element and Item2.Item2 is the link that encloses it.
                var te = child.Item1;
                var tableEnclosingLink = child.Item2.Item2;
                tableSets.Add (new TableSet (taxonomy, te, tableEnclosingLink, this));
            }
        }

        /// <summary>
        /// Рекурсивный поиск открытых осевых узлов в СМ
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        public List<AspectNode> GetListOpenAspectNodes (IParentChild start)
        {
            List<AspectNode> res = [];

            foreach (var item in start.Children)
            {
                // Descent stops at a node that has an open aspect node, and items that are not
                // IChildNodeOpenAspect are skipped along with their subtrees, so results come in
                // depth-first order of the Children lists.
                if (item is IChildNodeOpenAspect node)
                {
                    if (node.ChildOpenAspectNode is not null)
                    {
                        res.Add (node.ChildOpenAspectNode);
                    }
                    else
                    {
                        List<AspectNode> list = GetListOpenAspectNodes (item);
                        res.AddRange (list);
                    }
                }
            }

            return res;
        }
    }
}
