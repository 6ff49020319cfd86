namespace CYBEZA.Logging
{
    /// <summary>
    /// Abstract class that provides access to common formatting and the method 
    /// for creating the string form of a LogEntry.
    /// </summary>
    public abstract class LogEntryFormatter
    {
        /// <summary>
        /// An empty format string makes DateTime.ToString use the current culture's general "G"
        /// pattern.
        /// </summary>
        private string _formatString = "";

        /// <summary>
        /// Creates a LogEntryFormatter
        /// </summary>
        protected LogEntryFormatter()
        {
        }

        /// <summary>
        /// The string used to format the date of the log event.
        /// </summary>
        public string FormatString
        {
            set { _formatString = value; }
            get { return _formatString; }
        }

        /// <summary>
        /// Creates a string formatted form of a LogEntry.
        /// </summary>
        /// <param name="logEntry">A Log event.</param>
        /// <returns>The string value of a log event.</returns>
        protected internal abstract string AsString(LogEntry logEntry);

        /// <summary>
        /// Formats a date into a string using the FormatString property.
        /// </summary>
        /// <param name="logEntry">An entry containing a date.</param>
        /// <returns>The display value of the date</returns>
        protected string DateString(LogEntry logEntry)
        {
            // Only subclasses that call this honour FormatString. An invalid pattern throws
            // FormatException here.
            return logEntry.Date.ToString(FormatString);
        }
    }
}
