using System;
using System.Text;

namespace CYBEZA.Logging
{
    /// <summary>
    /// Information regarding a log event.
    /// </summary>
    [Serializable]
    public class LogEntry
    {
        /// <summary>
        /// Category is never set by the constructors, so it stays null until assigned through the
        /// property.
        /// </summary>
        private string _message;
        private System.DateTime _date;
        private string _sourceMethod;
        private string _sourceClass;
        private Level _logLevel;
        private TraceType _traceType;
        private object _category;

        /// <summary>
        /// Creates attributeless LogEntry.
        /// </summary>
        protected internal LogEntry() { }

        /// <summary>
        /// Creates LogEntry with logLevel, sourceClass hint, sourceMethod hint
        /// and a message.
        /// </summary>
        /// <param name="logLevel">Level of the message.</param>
        /// <param name="traceType">The entry &amp; exit value of the trace.</param>
        /// <param name="sourceClass">Hint to the name of the class.</param>
        /// <param name="sourceMethod">Hint to the name of the method.</param>
        /// <param name="message">Encasulated message.</param>
        protected internal LogEntry(Level logLevel, TraceType traceType, string sourceClass, string sourceMethod, string message)
            : this(logLevel, traceType, sourceClass, sourceMethod, message, DateTime.Now)
        {
        }

        /// <summary>
        /// Creates LogEntry with logLevel, sourceClass hint, sourceMethod hint
        /// and a message.
        /// </summary>
        /// <param name="logLevel">Level of the message.</param>
        /// <param name="traceType">The entry &amp; exit value of the trace.</param>
        /// <param name="sourceClass">Hint to the name of the class.</param>
        /// <param name="sourceMethod">Hint to the name of the method.</param>
        /// <param name="message">Encasulated message.</param>
        /// <param name="date">Date and time the entry was logged.</param>
        protected internal LogEntry(Level logLevel, TraceType traceType, string sourceClass, string sourceMethod, string message, DateTime date)
            : this()
        {
            // The date is stored as given. The shorter constructor passes DateTime.Now, which is
            // local time, not UTC.
            _logLevel = logLevel;
            _traceType = traceType;
            _sourceClass = sourceClass;
            _sourceMethod = sourceMethod;
            _message = message;
            _date = date;
        }

        /// <summary>
        /// Gets or sets the class the Logger is residing in.
        /// </summary>
        public string SourceClass
        {
            get { return _sourceClass; }
            set { _sourceClass = value; }
        }

        /// <summary>
        /// Gets or sets the method the Logger is residing in.
        /// </summary>
        public string SourceMethod
        {
            get { return _sourceMethod; }
            set { _sourceMethod = value; }
        }

        /// <summary>
        /// Gets or sets the entry &amp; exit value of the trace.
        /// </summary>
        public TraceType TraceType
        {
            get { return _traceType; }
            set { _traceType = value; }
        }

        /// <summary>
        /// Gets or sets the date this entry was logged.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// Gets or sets the string value of the message encased in this entry.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets the Level of this log event.
        /// </summary>
        public Level LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        /// <summary>
        /// Gets or sets additional information.
        /// </summary>
        public object Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Returns the LogLevel as a string.
        /// </summary>
        public string LogLevelString
        {
            // LogLevel is an enum, so "G" gives the member name, or the number when the value
            // matches no member.
            get { return LogLevel.ToString("G"); }
        }

        /// <summary>
        /// Returns the TraceType as a string.
        /// </summary>
        public string TraceTypeString
        {
            get { return this.TraceType.ToString("G"); }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Produces the same layout as LogEntryStandardFormatter.AsString, so a change here
            // should be made there too. Date, class and method go on the first line, each followed
            // by a space; level, trace marker and message go on the second.
            StringBuilder result = new StringBuilder();

            // The date uses the current culture's default format, not any formatter's
            // FormatString.
            result.AppendFormat("{0} ", this.Date);

            if (SourceClass != null)
            {
                result.AppendFormat("{0} ", SourceClass);
            }

            if (SourceMethod != null)
            {
                result.AppendFormat("{0} ", SourceMethod);
            }
            // AppendLine writes Environment.NewLine, so every entry spans two lines.
            result.AppendLine();

            if (LogLevelString != null)
            {
                result.AppendFormat("{0}: ", LogLevelString);
            }

            // NONE entries get no marker. Other trace types are padded to six characters so the
            // arrows line up, e.g. a four-letter name becomes the name, two spaces and "==>".
            // Names longer than six are not cut.
            if (this.TraceType != TraceType.NONE)
            {
                result.AppendFormat("{0}==>", this.TraceTypeString.PadRight(6, ' '));
            }

            result.Append(Message);

            return result.ToString();
        }
    }
}
