namespace XBRLCoreDomain.Configuration;

public static class GcConstants
{
    /// <summary>
    /// Number of contexts or facts the XBRL export writes between flushes and generation-0 collections.
    /// </summary>
    public const int FlushInterval = 12000;
}
