namespace CYBEZA.Logging
{
    /// <summary>
    /// Base of the loggers: filters log entries by level, formats them and hands the text to
    /// WriteToLog.
    /// </summary>
    public abstract class Logger
    {
        private bool _enabled = true;
        private LogEntryFilter _filter = new LogEntryPassFilter();
        private LogEntryFormatter _formatter = new LogEntryStandardFormatter();

        protected Logger()
        {
        }

        /// <summary>
        /// Gets or sets whether entries are written at all.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Gets or sets the lowest level that is written.
        /// </summary>
        public Level LogLevelThreshold
        {
            get { return _filter.LogLevelThreshold; }
            set { _filter.LogLevelThreshold = value; }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        public bool Log(Level level, string sourceClass, string sourceMethod, string message)
        {
            return Write(new LogEntry(level, TraceType.NONE, sourceClass, sourceMethod, message));
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        public bool Trace(Level level, TraceType traceType, string sourceClass, string sourceMethod, string message)
        {
            return Write(new LogEntry(level, traceType, sourceClass, sourceMethod, message));
        }

        private bool Write(LogEntry logEntry)
        {
            if (!Enabled || !_filter.ShouldLog(logEntry))
            {
                return false;
            }
            return WriteToLog(_formatter.AsString(logEntry));
        }

        /// <summary>
        /// Writes the text of one entry; false when it could not be written.
        /// </summary>
        internal bool WriteText(string s)
        {
            return WriteToLog(s);
        }

        protected abstract bool WriteToLog(string s);
    }
}
