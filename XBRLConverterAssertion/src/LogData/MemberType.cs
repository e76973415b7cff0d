namespace XBRLConverter.Assertion.LogData;

/// <summary>
///     The member type.
/// </summary>
public enum MemberType
{
    /// <summary>
    ///     The explicit.
    /// </summary>
    Explicit,

    /// <summary>
    ///     The typed.
    /// </summary>
    Typed
}
