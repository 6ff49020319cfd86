/*
 * Turns a log entry into two lines of text: the first holds the date and any class and method
 * names, the second holds the level, an optional trace marker and the message.
 */
using System.Text;

namespace CYBEZA.Logging
{
    public class LogEntryStandardFormatter : LogEntryFormatter
    {
        public LogEntryStandardFormatter()
            : base()
        {
        }


        /// <inheritdoc />
        protected internal override string AsString(LogEntry logEntry)
        {
            // The date uses its default culture formatting; the FormatString property and
            // DateString are not used here.
            StringBuilder result = new StringBuilder();

            result.AppendFormat("{0} ", logEntry.Date);

            if (logEntry.SourceClass != null)
            {
                result.AppendFormat("{0} ", logEntry.SourceClass);
            }

            if (logEntry.SourceMethod != null)
            {
                result.AppendFormat("{0} ", logEntry.SourceMethod);
            }
            result.AppendLine();

            if (logEntry.LogLevelString != null)
            {
                result.AppendFormat("{0}: ", logEntry.LogLevelString);
            }

            // Trace entries other than NONE get the trace name padded to six characters plus ==>,
            // so a four-letter name is followed by two spaces.
            if (logEntry.TraceType != TraceType.NONE)
            {
                result.AppendFormat("{0}==>", logEntry.TraceTypeString.PadRight(6, ' '));
            }

            result.Append(logEntry.Message);

            return result.ToString();
        }
    }
}
