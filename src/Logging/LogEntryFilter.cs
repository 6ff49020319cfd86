namespace CYBEZA.Logging
{
    /// <summary>
    /// Abstract LogFilter.
    /// </summary>
    public abstract class LogEntryFilter
    {
        /// <summary>
        /// With no setting, entries below INFO are dropped.
        /// </summary>
        private Level _logLevelThreshold = Level.INFO;

        /// <summary>
        /// Creates a LogEntryFilter.
        /// </summary>
        protected LogEntryFilter()
        {
        }

        /// <summary>
        /// Gets or sets the LogLevel threshold for determining if a log entry should be logged.
        /// Messages >= this value should be logged.
        /// </summary>
        public Level LogLevelThreshold
        {
            get { return _logLevelThreshold; }
            set { _logLevelThreshold = value; }
        }

        /// <summary>
        /// Determines if a message should be logged.
        /// </summary>
        /// <param name="logEntry">An log entry.</param>
        /// <returns>true if the message should be logged.</returns>
        protected internal bool ShouldLog(LogEntry logEntry)
        {
            // The threshold is checked first, so CanPass is never called for entries below it. The
            // comparison uses the enum's underlying numbers.
            return logEntry.LogLevel >= LogLevelThreshold && CanPass(logEntry);
        }

        /// <summary>
        /// Determines if a message should be logged.
        /// </summary>
        /// <param name="logEntry">An log entry.</param>
        /// <returns>True if the message can be logged.</returns>
        protected abstract bool CanPass(LogEntry logEntry);
    }
}
