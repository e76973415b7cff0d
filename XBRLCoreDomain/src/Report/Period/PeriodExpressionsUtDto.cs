/*
 * Carries one period expression for a tag as strings: either a single instant or a duration with a
 * start and an end. Each of the two constructors sets XbrlPeriodType to match the fields it fills.
 * The parameterless constructor and the init accessors let object initializers or `with` set any
 * combination. Equality, hashing and the copy constructor cover all five fields, so two instances
 * are equal only when the period type, the tag and all three period strings match.
 */
using XBRLCoreDomain.Period;

namespace XBRLCoreDomain.Report.Period;

public record PeriodExpressionsUtDto
{
    private readonly XbrlPeriodType _xbrlPeriodType;
    private readonly string? _tag;
    private readonly string? _durationStart;
    private readonly string? _durationEnd;
    private readonly string? _instant;

    /// <summary>
    /// Leaves every string null and XbrlPeriodType at the enum's zero value until init accessors
    /// set them.
    /// </summary>
    public PeriodExpressionsUtDto()
    {

    }

    /// <summary>
    /// Instant form: DurationStart and DurationEnd stay null, so this never equals a duration
    /// instance, because the period type and those fields differ.
    /// </summary>
    public PeriodExpressionsUtDto(string instantId, string tag)
    {
        Tag = tag;
        Instant = instantId;
        XbrlPeriodType = XbrlPeriodType.instant;
    }

    /// <summary>
    /// Duration form: Instant stays null, and start and end are stored as given, with no check that
    /// either is non-null.
    /// </summary>
    public PeriodExpressionsUtDto(string durationStarId, string durationEndId, string tag) {
        Tag = tag;
        DurationStart = durationStarId;
        DurationEnd = durationEndId;
        XbrlPeriodType = XbrlPeriodType.duration;
    }

    public XbrlPeriodType XbrlPeriodType {
        get {
            return _xbrlPeriodType;
        }
        init {
            _xbrlPeriodType=value;
        }
    }

    public string? Tag {
        get {
            return _tag;
        }
        init {
            _tag=value;
        }
    }

    public string? DurationStart {
        get {
            return _durationStart;
        }
        init {
            _durationStart=value;
        }
    }

    public string? DurationEnd {
        get {
            return _durationEnd;
        }
        init {
            _durationEnd=value;
        }
    }

    public string? Instant {
        get {
            return _instant;
        }
        init {
            _instant=value;
        }
    }

 
    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("PeriodExpressionsUtDto");
        stringBuilder.Append(" { ");
        // PrintMembers always returns true, so the output looks like "PeriodExpressionsUtDto {
        // XbrlPeriodType = instant, Tag = T, DurationStart = , DurationEnd = , Instant = I }". A
        // null string appends nothing.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException rather than overflowing the stack if printing
        // recurses too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("XbrlPeriodType = ");
        builder.Append(XbrlPeriodType.ToString());
        builder.Append(", Tag = ");
        builder.Append((object?)Tag);
        builder.Append(", DurationStart = ");
        builder.Append((object?)DurationStart);
        builder.Append(", DurationEnd = ");
        builder.Append((object?)DurationEnd);
        builder.Append(", Instant = ");
        builder.Append((object?)Instant);
        return true;
    }

    public override int GetHashCode()
    {
        // Folds the runtime type and then each field's hash in declaration order by
        // multiply-and-add. A null string contributes 0, so instances that are equal under Equals
        // hash alike even when fields are missing.
        return ((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<XbrlPeriodType>.Default.GetHashCode(_xbrlPeriodType)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(_tag!)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_durationStart!)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_durationEnd!)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_instant!);
    }

    /// <summary>
    /// Part of equality: a derived record reports its own type here, so it never equals a base
    /// instance that has the same field values.
    /// </summary>
    protected virtual Type EqualityContract => typeof(PeriodExpressionsUtDto);

    public virtual bool Equals(PeriodExpressionsUtDto? other)
    {
        return ((object)this == other) || (((object?)other != null) && EqualityContract == other.EqualityContract && EqualityComparer<XbrlPeriodType>.Default.Equals(_xbrlPeriodType, other._xbrlPeriodType) && EqualityComparer<string>.Default.Equals(_tag!, other._tag!) && EqualityComparer<string>.Default.Equals(_durationStart!, other._durationStart!) && EqualityComparer<string>.Default.Equals(_durationEnd!, other._durationEnd!) && EqualityComparer<string>.Default.Equals(_instant!, other._instant!));
    }

    /// <summary>
    /// Runs for `with` expressions. Strings are immutable, so copying the five references yields an
    /// independent copy.
    /// </summary>
    protected PeriodExpressionsUtDto(PeriodExpressionsUtDto original)
    {
        _xbrlPeriodType = original._xbrlPeriodType;
        _tag = original._tag;
        _durationStart = original._durationStart;
        _durationEnd = original._durationEnd;
        _instant = original._instant;
    }
}
