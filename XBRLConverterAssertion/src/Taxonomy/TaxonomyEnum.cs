using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace XBRLConverter.Assertion.Taxonomy;

/// <summary>
///     The enum balance type.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum EnumBalanceType
{
    /// <summary>
    ///     The unknown.
    /// </summary>
    unknown,

    /// <summary>
    ///     The credit.
    /// </summary>
    credit,

    /// <summary>
    ///     The debit.
    /// </summary>
    debit
}

/// <summary>
///     The enum period type.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum EnumPeriodType
{
    /// <summary>
    ///     The unknown.
    /// </summary>
    unknown,

    /// <summary>
    ///     The instant.
    /// </summary>
    instant,

    /// <summary>
    ///     The duration.
    /// </summary>
    duration
}

/// <summary>
///     The enum substitution group.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum EnumSubstitutionGroup
{
    /// <summary>
    ///     The unknown.
    /// </summary>
    unknown,

    /// <summary>
    ///     The item.
    /// </summary>
    item,

    /// <summary>
    ///     The tuple.
    /// </summary>
    tuple,

    /// <summary>
    ///     The dimension item.
    /// </summary>
    dimensionItem,

    /// <summary>
    ///     The hypercube item.
    /// </summary>
    hypercubeItem
}

/// <summary>
///     The enum xsd type.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum EnumXsdType
{
    /// <summary>
    ///     The unknown type.
    /// </summary>
    unknownType,

    /// <summary>
    ///     The pure item type.
    /// </summary>
    pureItemType,

    /// <summary>
    ///     The monetary item type.
    /// </summary>
    monetaryItemType,

    /// <summary>
    ///     The shares item type.
    /// </summary>
    sharesItemType,

    /// <summary>
    ///     The non zero decimal item type.
    /// </summary>
    nonZeroDecimalItemType,

    /// <summary>
    ///     The decimal item type.
    /// </summary>
    decimalItemType,

    /// <summary>
    ///     The string item type.
    /// </summary>
    stringItemType,

    /// <summary>
    ///     The QName item type.
    /// </summary>
    QNameItemType,

    /// <summary>
    ///     The integer item type.
    /// </summary>
    integerItemType,

    /// <summary>
    ///     The date item type.
    /// </summary>
    dateItemType,

    /// <summary>
    ///     The DateTime item type.
    /// </summary>
    dateTimeItemType
}

/// <summary>
///     The balance type of an element.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum XbrlBalanceTypeEnum
{
    /// <summary>
    ///     The debit.
    /// </summary>
    debit,

    /// <summary>
    ///     The credit.
    /// </summary>
    credit
}

/// <summary>
///     The period type of an element.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum XbrlPeriodTypeEnum
{
    /// <summary>
    ///     The instant.
    /// </summary>
    instant,

    /// <summary>
    ///     The duration.
    /// </summary>
    duration
}
