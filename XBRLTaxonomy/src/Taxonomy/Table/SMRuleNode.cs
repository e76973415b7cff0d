/*
 * Represents a rule node whose aspects become constraint sets: each rule set with items yields a
 * tagged set, and loose aspects share one untagged default set created on first use. Labels fall
 * back to those of the aspects. After its subtree is built, a non-merge node with children gets a
 * rollup node, while a merge node dissolves itself, handing its open-aspect data to its parent and
 * its tag selector and aspects to its children, then moving those children up to its parent.
 */
using XBRLTaxonomy.Taxonomy.Aspect;
using XBRLTaxonomy.XML.xbrl_org_2014_table;
namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Структурный нод для описания правил (Rule)
/// </summary>
public class SMRuleNode : ClosedNode
{
    private readonly ConstraintSet? defConstraintSet;
    public bool Abstract { get; protected set; }

    protected SMRuleNode (TaxonomyXBRL taxonomy, RuleNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
        : base (taxonomy, dn, tableEnclosingLink, parent, order)
    {
        Abstract = dn.@abstract;

        if (dn.Items != null)
        {
            foreach (var item in dn.Items)
            {
                switch (item)
                {
                    case ruleSettype ruleSet:
                        // A rule set without items adds no constraint set, not even an empty one.
                        if (ruleSet.Items == null) continue;
                        var constraintSet = new ConstraintSet (ruleSet.tag);
                        ConstraintSets.Add (constraintSet);
                        foreach (XML.xbrl_org_2008_formula.abstractaspecttype ruleItem in ruleSet.Items)
                        {
                            constraintSet.Aspects.Add (Aspect.Aspect.Create (taxonomy, ruleItem));
                        }
                        break;
                    case XML.xbrl_org_2008_formula.abstractaspecttype aspect:
                        if (defConstraintSet == null)
                        {
                            defConstraintSet = new ConstraintSet (null);
                            ConstraintSets.Add (defConstraintSet);
                        }
                        var ruleAspect = Aspect.Aspect.Create (taxonomy, aspect);
                        defConstraintSet.Aspects.Add (ruleAspect);
                        break;
                }
            }
        }
        AddLabels ();
    }

    /// <summary>
    /// Runs only when no existing label has an empty Role, for example with no labels at all or
    /// only labels with explicit roles; Label constructors without a role leave Role as an empty
    /// string.
    /// </summary>
    private void AddLabels ()
    {
        //Если нет лейблов, то берем лейблы из аспектов
        bool containsEmptyRoleLabels = Labels.Any (p => string.IsNullOrEmpty (p.Role));
        if (!containsEmptyRoleLabels)
        {
            foreach (var constrSet in ConstraintSets)
            {
                foreach (var item in constrSet.Aspects)
                {
                    if (item is AspectPeriod per)
                    {
                        ExpressionIds.AddRange (per.ExpressionsIds);
                    }
                    foreach (var label in item.Labels)
                    {
                        // Copied aspect labels are marked as coming from the processor.
                        Labels.Add (new Label (label, LabelSourceEnum.processor));
                    }
                    Documentations.AddRange (item.Documentations);
                }
            }
        }
    }
    public static SMRuleNode CreateNode (TaxonomyXBRL taxonomy, RuleNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
    {
        return new SMRuleNode (taxonomy, dn, tableEnclosingLink, parent, order);
    }

    protected override void CreateSubtreeNodes (TaxonomyXBRL taxonomy,
        DefinitionNodeType dn, Link tableEnclosingLink, IParentChild parent)
    {
        base.CreateSubtreeNodes (taxonomy, dn, tableEnclosingLink, parent);

        // Base runs first so Children is filled before the rollup and merge checks; childrenfirst
        // picks decimal.MaxValue, anything else decimal.MinValue, the two ends of the ascending
        // Order sort.
        if (dn is RuleNodeType { @abstract: false, merge: false } rn
            && Children.Count > 0)
        {
            if (rn.parentChildOrderSpecified
                && rn.parentChildOrder == parentChildOrdertype.childrenfirst)
            {
                this.CreateRollupNode (decimal.MaxValue);
            }
            else
            {
                this.CreateRollupNode (decimal.MinValue);
            }
        }

        if (dn is not RuleNodeType { merge: true } mn)
            return;
        if (!string.IsNullOrEmpty (ChildNodeOpenAspectName))
        {
            //Передаем свойства отноительно ChildNodeOpenAspectName нода владельца. 
            if (Parent is Node parentNode)
            {
                parentNode.ChildNodeOpenAspectName = ChildNodeOpenAspectName;
                parentNode.IdNode = IdNode;
                parentNode.ChildOpenAspectNode = ChildOpenAspectNode;
            }
        }
        // This loop is not disturbed by the moves, because AddChild appends to the parent's list
        // and repoints the child's Parent, leaving this node's Children unchanged.
        foreach (var child in Children)
        {
            if (child is Node childNode)
            {
                if (!string.IsNullOrEmpty (mn.tagSelector)
                    && string.IsNullOrEmpty (childNode.TagSelector))
                {
                    childNode.TagSelector = mn.tagSelector;
                }
                foreach (var def in ConstraintSets)
                {
                    if (childNode.ConstraintSets.Count == 0)
                    {
                        childNode.ConstraintSets.Add (new ConstraintSet (null));
                    }
                    foreach (var chde in childNode.ConstraintSets)
                    {
                        for (int i = 0; i < def.Aspects.Count; i++)
                        {
                            // An aspect is added only when the child set has none with the same
                            // Name, so the child's own aspects take precedence.
                            if (!chde.Aspects.Any (x => x.Name == def.Aspects[i].Name))
                                chde.Aspects.Add (def.Aspects[i]);
                        }
                    }

                }
                // Children keep their relative order inside this node's slot: with Order 3 and a
                // child Order of 20, the child gets 3.02.
                childNode.Order = Order +
                    (childNode.Order / 1000);
                Parent.AddChild (child);
            }
        }
        // Removing this node last leaves its former children directly under the parent.
        Parent.RemoveChild (this);
    }
}
