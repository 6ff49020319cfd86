/*
 * Sends application logging to two shared rolling file loggers, one for messages and one for
 * trace, both configured from a key=value properties file. Building an instance reads that file
 * and replaces both static loggers, so every instance writes through the loggers built last. Log
 * looks up a resource text by bundle and key, formats it and writes it to the message logger.
 * Trace formats a literal text and writes it to the trace logger. Either one can also echo the
 * text to the console in UTF-8.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Globalization;
using CYBEZA.Common;
using System.Collections.Generic;

namespace CYBEZA.Logging
{
    public class TALDAVELLogger
    {
        /**
         * List of properties found in logging.properties
         * */
        //Message logger
        private static readonly string MESSAGE_PATTERN              = "com.ibm.tivoli.taldavel.logger.MessageFileHandler.pattern";
        /// <summary>
        /// Property keys read from the logging properties file. The pattern, count and limit keys
        /// must all be present, or that logger uses the built-in path and defaults.
        /// </summary>
        private static readonly string MESSAGE_COUNT                = "com.ibm.tivoli.taldavel.logger.MessageFileHandler.count";
        private static readonly string MESSAGE_LIMIT                = "com.ibm.tivoli.taldavel.logger.MessageFileHandler.limit";
        private static readonly string MESSAGE_LEVEL                = "com.ibm.tivoli.taldavel.logger.MessageFileHandler.level";

        //Trace logger
        private static readonly string TRACE_PATTERN                = "com.ibm.tivoli.taldavel.logger.TraceFileHandler.pattern";
        private static readonly string TRACE_COUNT                  = "com.ibm.tivoli.taldavel.logger.TraceFileHandler.count";
        private static readonly string TRACE_LIMIT                  = "com.ibm.tivoli.taldavel.logger.TraceFileHandler.limit";
        private static readonly string TRACE_LEVEL                  = "com.ibm.tivoli.taldavel.logger.TraceFileHandler.level";

        /**
         * Default values for Message and Trace logger.
         * */
        private static readonly int MAX_FILES                       = 10;
        /// <summary>
        /// Fallback file count and size, used when the keys are absent; the message count and limit
        /// also fall back when they cannot be parsed.
        /// </summary>
        private static readonly int MAX_SIZE                        = 1000000;
       
        /// <summary>
        /// Static, so every instance shares them and each properties load replaces them; Log and
        /// Trace throw NullReferenceException if no instance has been built yet.
        /// </summary>
        private static Logger messageLogger;
        private static Logger traceLogger;

        /// <summary>
        /// Loads the non-batch settings, whose file names carry _net.
        /// </summary>
        internal TALDAVELLogger()
        {
            LoadProperties();
        }

        /// <summary>
        /// A true batch flag selects the _batch file names instead of _net.
        /// </summary>
        internal TALDAVELLogger(Boolean batch)
        {
            LoadProperties(batch);
        }

        internal void LoadProperties()
        {
            LoadProperties(false);
        }

        internal void LoadProperties(Boolean batch)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // A missing or unreadable file throws here, before either logger is replaced.
            String[] contents = File.ReadAllLines(Configuration.LoggingProperties);
            String[] keyValuePair;
            String pathlessLocation;
            int maxFiles;
            int maxSize;

            foreach (String s in contents)
            {
                // Only lines whose very first character is # are skipped; an indented # line is
                // still split.
                if (!s.StartsWith("#"))
                {
                    keyValuePair = s.Split('=');

                    // Lines with no = or with more than one are dropped, so a value containing =
                    // is ignored; a key that appears twice makes Dictionary.Add throw
                    // ArgumentException.
                    if (keyValuePair.Length == 2)
                    {
                        properties.Add(keyValuePair[0].Trim(), keyValuePair[1].Trim());
                    }
                }
            }

            /**
             * Binding logger properties for Message.log by using properties read from logging.properties
             * */

            /**
             * Assigning file name for MESSAGE.LOG
             * */
            if (properties.ContainsKey(MESSAGE_PATTERN) && properties.ContainsKey(MESSAGE_COUNT) && properties.ContainsKey(MESSAGE_LIMIT))
            {
                // %g becomes a {0} slot, so message%g.log turns into message_net{0}.log or
                // message_batch{0}.log, and that string goes to RollOverSizeStrategy.
                if (!batch)
                {
                    pathlessLocation = properties[MESSAGE_PATTERN].Replace("%g", "_net{0}");
                }
                else
                {
                    pathlessLocation = properties[MESSAGE_PATTERN].Replace("%g", "_batch{0}");
                }

                // An unparsable count or limit falls back to 10 files or 1000000 for the size
                // instead of throwing.
                maxFiles = Int32.TryParse(properties[MESSAGE_COUNT], out maxFiles) ? maxFiles : MAX_FILES;
                maxSize = Int32.TryParse(properties[MESSAGE_LIMIT], out maxSize) ? maxSize : MAX_SIZE;

            }
            else
            {
                if (!batch)
                {
                    // Without all three keys, the path is built under Configuration.InstallPath
                    // with backslash separators.
                    pathlessLocation = Path.Combine(Configuration.InstallPath, "logs\\server\\message_net{0}.log");
                }
                else
                {
                    pathlessLocation = Path.Combine(Configuration.InstallPath, "logs\\server\\message_batch{0}.log");
                }

                maxFiles = MAX_FILES;
                maxSize = MAX_SIZE;

            }
            messageLogger = new InsistentLogger(new RollingFileLogger(new RollingFileLogger.RollOverSizeStrategy(pathlessLocation, maxFiles, maxSize)), 50, 5);

            if (properties.ContainsKey(MESSAGE_LEVEL))
            {
                // Level.Parse here is Enum.Parse: the value must name a Level member with exact
                // case, or ArgumentException is thrown; without the key the threshold is FINE.
                messageLogger.LogLevelThreshold = (Level)Level.Parse(typeof(Level), properties[MESSAGE_LEVEL]);
            }
            else
            {
                messageLogger.LogLevelThreshold = Level.FINE;
            }
            messageLogger.Enabled = true;


            /**
             * Binding logger properties for trace.log by using properties while reading logging.properties
             * */
            if (properties.ContainsKey(TRACE_PATTERN) && properties.ContainsKey(TRACE_COUNT) && properties.ContainsKey(TRACE_LIMIT))
            {
                if (!batch)
                {
                    pathlessLocation = properties[TRACE_PATTERN].Replace("%g", "_net{0}");
                }
                else
                {
                    pathlessLocation = properties[TRACE_PATTERN].Replace("%g", "_batch{0}");
                }

                // These use int.Parse, so a non-numeric trace count or limit throws
                // FormatException after the message logger has already been replaced.
                maxFiles = int.Parse(properties[TRACE_COUNT]);
                maxSize = int.Parse(properties[TRACE_LIMIT]);
            }
            else
            {
                if (!batch)
                {
                    pathlessLocation = Path.Combine(Configuration.InstallPath, "logs\\server\\trace_net{0}.log");
                }
                else
                {
                    pathlessLocation = Path.Combine(Configuration.InstallPath, "logs\\server\\trace_batch{0}.log");
                }

                maxFiles = MAX_FILES;
                maxSize = MAX_SIZE;
            }

            traceLogger = new InsistentLogger(new RollingFileLogger(new RollingFileLogger.RollOverSizeStrategy(pathlessLocation, maxFiles, maxSize)), 50, 5);
            if (properties.ContainsKey(TRACE_LEVEL))
            {
                // Same parsing rule as the message level, with FINE as the default.
                traceLogger.LogLevelThreshold = (Level)Level.Parse(typeof(Level), properties[TRACE_LEVEL]);
            }
            else
            {
                traceLogger.LogLevelThreshold = Level.FINE;
            }

            traceLogger.Enabled = true;

        }

        /// <summary>
        /// True if at least one enabled logger has a threshold at or below the level; it does not
        /// say which one, and Log and Trace remap the level before writing.
        /// </summary>
        public Boolean IsEnabled(Level level)
        {
            return (messageLogger.Enabled && level >= messageLogger.LogLevelThreshold) || (traceLogger.Enabled && level >= traceLogger.LogLevelThreshold);
        }

        /// <summary>
        /// Scans every type in the assembly holding CYBEZA.Messages.SharedMessages and compares the
        /// bundle name, ignoring case, with each type's full name and then its JAVA_CLASS property
        /// value; the first match supplies the ResourceManager.
        /// </summary>
        public string GetMessage(string bundel, string key)
        {
            Boolean found = false;
            ResourceManager resourceFile = null;

            // If that type cannot be loaded, GetType returns null and GetAssembly throws.
            Type type = Type.GetType("CYBEZA.Messages.SharedMessages, CYBEZA.Messages");
            Assembly assembly = Assembly.GetAssembly(type);
            foreach (Type t in assembly.GetTypes())
            {
                found = t.FullName.Equals(bundel, StringComparison.InvariantCultureIgnoreCase);
                if (!found)
                {
                    PropertyInfo pi = t.GetProperty("JAVA_CLASS");
                    if (pi != null)
                    {                        
                        string property = pi.GetValue(pi, null).ToString();
                        found = property.Equals(bundel, StringComparison.InvariantCultureIgnoreCase);
                    }
                }

                if (found)
                {
                    resourceFile = new ResourceManager(t);
                    break;
                }
            }

            if (resourceFile == null)
            {
                // Thrown when no type matches the bundle name; a matching bundle that lacks the
                // key makes GetString return null instead.
                throw new ApplicationException(String.Format("Resource key '{0}' not found in '{1}'", key, bundel));
            }

            return resourceFile.GetString(key);

        }

        #region Logging method

        public void Log(Level level, Type sourceClass, String sourceMethod, String resourceBundleName, String msgId)
        {
            Log(false, level, sourceClass, sourceMethod, resourceBundleName, msgId, null);
        }

        public void Log(Level level, Type sourceClass, String sourceMethod, String resourceBundleName, String msgId, params object[] values)
        {
            Log(false, level, sourceClass, sourceMethod, resourceBundleName, msgId, values);
        }

        public void Log(Boolean stdout, Level level, Type sourceClass, String sourceMethod, String resourceBundleName, String msgId, params object[] values)
        {
            // FINE, FINER and FINEST are raised to INFO, both for the message log and for choosing
            // the console stream.
            if (level == Level.FINE || level == Level.FINER || level == Level.FINEST)
            {
                level = Level.INFO;
            }

            String msg = GetMessage(resourceBundleName, msgId);
            // values is null only through the overload without values; the params overload with no
            // extra arguments passes an empty array, so msg still goes through String.Format and
            // any literal braces in it must be doubled.
            String message = values == null ? msg : String.Format(CultureInfo.CurrentCulture, msg, values);
            messageLogger.Log(level, sourceClass.FullName, sourceMethod, message);

            if (stdout)
            {
                // The console encoding is set to UTF-8 for the echo and restored afterwards; only
                // ERROR goes to standard error.
                System.Text.Encoding currentEncoding = Console.OutputEncoding;
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                if (level == Level.ERROR)
                    Console.Error.WriteLine(message);
                else
                    Console.WriteLine(message);
                Console.OutputEncoding = currentEncoding;
            }
        }

        public void Trace(TraceType traceType, Level level, Type sourceClass, String sourceMethod, String message)
        {
            Trace(false, traceType, level, sourceClass, sourceMethod, message, null);
        }

        public void Trace(TraceType traceType, Level level, Type sourceClass, String sourceMethod, String message, params object[] values)
        {
            Trace(false, traceType, level, sourceClass, sourceMethod, message, values);
        }

        public void Trace(Boolean stdout, TraceType traceType, Level level, Type sourceClass, String sourceMethod, String message, params object[] values)
        {
            // ERROR, WARNING and INFO are lowered to FINE, so those levels never reach the trace
            // log above FINE.
            if (level == Level.ERROR || level == Level.WARNING || level == Level.INFO)
            {
                level = Level.FINE;
            }


            String msg = values == null ? message : String.Format(CultureInfo.CurrentCulture, message, values);
            // Writes only to the trace logger and passes the trace type along; the console echo
            // uses standard output whatever the level.
            traceLogger.Trace(level, traceType, sourceClass.FullName, sourceMethod, msg);

            if (stdout)
            {
                System.Text.Encoding currentEncoding = Console.OutputEncoding;
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                Console.WriteLine(msg);
                Console.OutputEncoding = currentEncoding;
            }
        }
        #endregion Logging method
    }
}
