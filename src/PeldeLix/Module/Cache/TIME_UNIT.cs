namespace PeldeLix.Module.Cache
{
    /// <summary>
    /// Each value is the number of milliseconds in one unit.
    /// </summary>
    public enum TIME_UNIT : long
    {
        Milliseconds = 1,
        Seconds = 1000,
        Minutes = 60000,
        Hours = 3600000,
        Days = 86400000
    }
}
