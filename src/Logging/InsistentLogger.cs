/*
 * Hands already formatted text to the inner logger's WriteText, which skips that logger's own
 * Enabled flag and level filter. It retries up to the given number of times with a pause between
 * attempts and reports whether any attempt succeeded.
 */
using System.Threading;

namespace CYBEZA.Logging
{
    /// <summary>
    /// Retries the write of an inner logger while it fails.
    /// </summary>
    public class InsistentLogger : Logger
    {
        private Logger _logger;
        private int _tries;
        private int _waitMilliseconds;

        public InsistentLogger(Logger logger, int tries, int waitMilliseconds)
        {
            _logger = logger;
            _tries = tries;
            _waitMilliseconds = waitMilliseconds;
        }

        protected override bool WriteToLog(string s)
        {
            // The sleep also follows the last failure. With 3 tries and 100 ms, a logger that
            // keeps failing is called 3 times and blocks for 300 ms; 0 tries returns false at
            // once.
            for (int i = 0; i < _tries; i++)
            {
                if (_logger.WriteText(s))
                {
                    return true;
                }
                Thread.Sleep(_waitMilliseconds);
            }
            return false;
        }
    }
}
