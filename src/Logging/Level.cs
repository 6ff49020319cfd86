namespace CYBEZA.Logging
{
    /// <summary>
    /// Lists levels that indicate their relative priority
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// Priority follows the number, not the listing order: VERBOSE 1 is lowest and ERROR 7 is
        /// highest.
        /// </summary>
        INFO = 5,
        WARNING = 6,
        FINEST = 2,
        FINER = 3,
        FINE = 4,
        VERBOSE = 1,
        ERROR = 7,
    }
}
