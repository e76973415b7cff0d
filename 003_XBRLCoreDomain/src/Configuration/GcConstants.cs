namespace XBRLCoreDomain.Configuration;

public static class GcConstants
{
    /// <summary>
    /// Value in milliseconds if used as a timer period: 12000 gives 12 seconds.
    /// </summary>
    public const int FlushInterval = 12000;
}
