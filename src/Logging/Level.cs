namespace CYBEZA.Logging
{
    /// <summary>
    /// Lists levels that indicate their relative priority
    /// </summary>
    public enum Level
    {
        INFO = 1,
        WARNING = 2,
        FINEST = 3,
        FINER = 4,
        FINE = 5,
        VERBOSE = 6,
        ERROR = 7,
    }
}
