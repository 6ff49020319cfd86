using System;
using System.Diagnostics;

namespace CYBEZA.Logging
{
    public class TALDAVELLoggerFactory
    {
        private static TALDAVELLogger logger;

        /// <summary>
        /// Every read builds a new TALDAVELLogger, rereading the properties file and replacing both
        /// shared loggers. The process name must be exactly "BatchReporting" to get the batch file
        /// names.
        /// </summary>
        public static TALDAVELLogger Logger
        {
            get 
            {
                Process currentProcess = Process.GetCurrentProcess();

                if (currentProcess.ProcessName.Equals("BatchReporting"))
                {
                    logger = new TALDAVELLogger(true);
                }
                else
                {
                    logger = new TALDAVELLogger();
                }

                return logger;
            }
        }

        public static void ResetConigProperties()
        {
            // Reloads with the non-batch file names. Throws NullReferenceException if Logger has
            // not been read yet.
            logger.LoadProperties();
        }
    }
}
