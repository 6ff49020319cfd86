using System;
using System.Web;
using CYBEZA.Logging;

namespace CYBEZA.Common
{
    /// <summary>
    /// CYBEZA.Common.Trace class
    /// </summary>
    public class Trace
    {
        /// <summary>
        /// The one logger shared by all callers, taken once when the type is first used.
        /// </summary>
        private static TALDAVELLogger logger = TALDAVELLoggerFactory.Logger;
        private static bool IsHttpTraceEnabled
        {
            get
            {
                // Outside a request, or with page tracing off, messages go only to the logger.
                return HttpContext.Current != null && HttpContext.Current.Trace != null && HttpContext.Current.Trace.IsEnabled;
            }
        }
        /// <summary>
        /// Writes an error string to the trace logger file.
        /// </summary>
        /// <param name="message"></param>
        public static void Error(Type sourceClass, string sourceMethod, string message)
        {
            Write(TraceType.NOTE, Level.ERROR, sourceClass, sourceMethod, message, null);
        }

        /// <summary>
        /// Writes a warning string to the trace logger file.
        /// </summary>
        /// <param name="message"></param>
        public static void Warn(Type sourceClass, string sourceMethod, string message)
        {
            Write(TraceType.NOTE, Level.WARNING, sourceClass, sourceMethod, message, null);
        }

        /// <summary>
        /// Write a message to the trace logger, utilizes a default traceType and level.
        /// </summary>
        /// <param name="sourceClass"></param>
        /// <param name="sourceMethod"></param>
        /// <param name="message"></param>
        public static void Write(Type sourceClass, string sourceMethod, string message)
        {
            Write(TraceType.NOTE, Level.INFO, sourceClass, sourceMethod, message, null);
        }

        /// <summary>
        /// Write a message to the trace logger without format arguments.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="level"></param>
        /// <param name="sourceClass"></param>
        /// <param name="sourceMethod"></param>
        /// <param name="message"></param>
        public static void Write(TraceType type, Level level, Type sourceClass, string sourceMethod, string message)
        {
            Write(type, level, sourceClass, sourceMethod, message, null);
        }

        /// <summary>
        /// Write a message to the trace logger. First it writes it to the HttpContext.Current.Trace.Warn or HttpContext.Current.Trace.Write.
        /// If Level == Level.WARNING or Level.ERROR, it uses the HttpContext.Current.Trace.Warn. The message string is formatted
        /// if there are any passed-in variables(args).
        /// </summary>
        /// <param name="type"></param>
        /// <param name="level"></param>
        /// <param name="sourceClass"></param>
        /// <param name="sourceMethod"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public static void Write(TraceType type, Level level, Type sourceClass, string sourceMethod, string message, params object[] args)
        {
            // The args-free overloads pass null, so messages containing braces are not run through
            // string.Format. With args, an unmatched brace throws FormatException.
            string outputMsg = (args == null ? message : string.Format(message, args));

            if (IsHttpTraceEnabled)
            {
                // WARNING and ERROR go through Trace.Warn so they stand out in the ASP.NET trace
                // output.
                if (level == Level.WARNING || level == Level.ERROR)
                {
                    HttpContext.Current.Trace.Warn(outputMsg);
                }
                else
                {
                    HttpContext.Current.Trace.Write(outputMsg);
                }
            }
            // ERROR is logged even when the logger reports the level as disabled. Other levels are
            // logged only when enabled.
            if (logger.IsEnabled(level) || level == Level.ERROR)
            {
                logger.Trace(type, level, sourceClass, sourceMethod, outputMsg);
            }
        }

        /// <summary>
        /// Writes a message to the log
        /// </summary>
        /// <param name="level"></param>
        /// <param name="sourceClass"></param>
        /// <param name="sourceMethod"></param>
        /// <param name="resourceBundleName"></param>
        /// <param name="messageId"></param>
        /// <param name="args"></param>
        public static void Log(Level level, Type sourceClass, string sourceMethod, string resourceBundleName, string messageId, params object[] args)
        {
            logger.Log(level, sourceClass, sourceMethod, resourceBundleName, messageId, args);
        }

        /// <summary>
        /// Sends a free-text trace message and a resource-bundle log message for the same event,
        /// each with its own arguments.
        /// </summary>
        public static void WriteMessages(TraceType type, Level level, Type sourceClass, string sourceMethod, string resourceBundleName, string traceMessage, object[] traceArgs, string messageId, object[] logArgs)
        {
            Write(type, level, sourceClass, sourceMethod, traceMessage, traceArgs);
            Log(level, sourceClass, sourceMethod, resourceBundleName, messageId, logArgs);
        }
    }
}
