using System.Diagnostics.CodeAnalysis;

namespace XBRLConverter.Assertion.Linkbase;

/// <summary>
///     The arc role.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum ArcRole
{
    /// <summary>
    ///     The unknown.
    /// </summary>
    arcRoleUnknown,

    /// <summary>
    ///     The element label.
    /// </summary>
    arcRoleElementLabel,

    /// <summary>
    ///     The assertion satisfied severity.
    /// </summary>
    arcRoleAssertionSatisfiedSeverity,

    /// <summary>
    ///     The assertion unsatisfied severity.
    /// </summary>
    arcRoleAssertionUnsatisfiedSeverity,

    /// <summary>
    ///     The variable set.
    /// </summary>
    arcRoleVariableSet,

    /// <summary>
    ///     The variable set precondition.
    /// </summary>
    arcRoleVariableSetPrecondition,

    /// <summary>
    ///     The assertion satisfied message.
    /// </summary>
    arcRoleAssertionSatisfiedMessage,

    /// <summary>
    ///     The assertion unsatisfied message.
    /// </summary>
    arcRoleAssertionUnsatisfiedMessage,

    /// <summary>
    ///     The variable filter.
    /// </summary>
    arcRoleVariableFilter,

    /// <summary>
    ///     The variable set filter.
    /// </summary>
    arcRoleVariableSetFilter,

    /// <summary>
    ///     The summation item.
    /// </summary>
    arcRoleSummationItem,

    /// <summary>
    ///     The essence alias.
    /// </summary>
    arcRoleEssenceAlias,

    /// <summary>
    ///     The general special.
    /// </summary>
    arcRoleGeneralSpecial,

    /// <summary>
    ///     The similar tuples.
    /// </summary>
    arcRoleSimilarTuples,

    /// <summary>
    ///     The requires element.
    /// </summary>
    arcRoleRequiresElement,

    /// <summary>
    ///     The parent child.
    /// </summary>
    arcRoleParentChild,

    /// <summary>
    ///     The child parent.
    /// </summary>
    arcRoleChildParent,

    /// <summary>
    ///     The aggregator contributor.
    /// </summary>
    arcRoleAggregatorContributor,

    /// <summary>
    ///     The concept label.
    /// </summary>
    arcRoleConceptLabel,

    /// <summary>
    ///     The boolean filter.
    /// </summary>
    arcRoleBooleanFilter,

    /// <summary>
    ///     The domain member.
    /// </summary>
    arcRoleDomainMember,

    /// <summary>
    ///     The hypercube all.
    /// </summary>
    arcRoleHypercubeAll,

    /// <summary>
    ///     The hypercube not all.
    /// </summary>
    arcRoleHypercubeNotAll,

    /// <summary>
    ///     The hypercube dimension.
    /// </summary>
    arcRoleHypercubeDimension,

    /// <summary>
    ///     The dimension domain.
    /// </summary>
    arcRoleDimensionDomain,

    /// <summary>
    ///     The dimension default.
    /// </summary>
    arcRoleDimensionDefault,

    /// <summary>
    ///     The fact footnote.
    /// </summary>
    arcRoleFactFootnote,

    /// <summary>
    ///     The concept reference.
    /// </summary>
    arcRoleConceptReference,

    /// <summary>
    ///     The consistency assertion parameter.
    /// </summary>
    arcRoleConsistencyAssertionParameter,

    /// <summary>
    ///     The consistency assertion formula.
    /// </summary>
    arcRoleConsistencyAssertionFormula
}
