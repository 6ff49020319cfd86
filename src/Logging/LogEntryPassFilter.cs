/*
 * Accepts every entry, so only the inherited level threshold decides what gets logged.
 */
namespace CYBEZA.Logging
{
    public class LogEntryPassFilter : LogEntryFilter
    {
        public LogEntryPassFilter()
            : base()
        {
        }
        protected override bool CanPass(LogEntry logEntry)
        {
            return true;
        }

    }
}
