/*
 * Exercises the logging library three ways. First, the factory logger is configured from a
 * properties file under a temporary home folder. Second, a TextWriterLogger is held to a level
 * threshold. Third, a FileLogger is opened by a relative name. The first test points TALDAVEL_HOME
 * at its own folder, then restores the variable and resets the factory's configuration so later
 * tests load their own.
 */
using System;
using System.IO;
using CYBEZA.Logging;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        [Fact]
        public void MessageAndTraceFilesAreWrittenAndRolled()
        {
            string home = Path.Combine(Path.GetTempPath(), "cybeza-logging-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "config"));
            string prefix = "com.ibm.tivoli.taldavel.logger.";
            // A 300-byte limit with a count of 2 makes the ten trace entries roll over. Two trace
            // generations must therefore exist, and no third.
            File.WriteAllLines(Path.Combine(home, "config", "logging.properties"), new[] {
                prefix + "MessageFileHandler.level=INFO",
                prefix + "TraceFileHandler.pattern=" + Path.Combine(home, "trace%g.log"),
                prefix + "TraceFileHandler.count=2",
                prefix + "TraceFileHandler.limit=300",
            });
            string savedHome = Environment.GetEnvironmentVariable("TALDAVEL_HOME");
            Environment.SetEnvironmentVariable("TALDAVEL_HOME", home);
            try
            {
                // The logger is taken only after TALDAVEL_HOME points at the temporary folder, so
                // the factory's configuration comes from the file written above.
                TALDAVELLogger logger = TALDAVELLoggerFactory.Logger;
                logger.Log(Level.ERROR, GetType(), "Test", "CYBEZA.Messages.CommonMessages", "REGISTRY_ACCESS_ERROR");
                for (int i = 0; i < 10; i++)
                {
                    logger.Trace(TraceType.NOTE, Level.INFO, GetType(), "Test", "trace entry " + i);
                }

                Assert.Contains(CYBEZA.Messages.CommonMessages.REGISTRY_ACCESS_ERROR, File.ReadAllText(Path.Combine(home, "logs", "server", "message_net0.log")));
                // The pattern is trace%g.log, but the files checked are trace_net0 and trace_net1,
                // so the library puts its own suffix where %g stands. Entry 9, the last one
                // written, is found in generation 0.
                Assert.Contains("trace entry 9", File.ReadAllText(Path.Combine(home, "trace_net0.log")));
                Assert.Contains("trace entry", File.ReadAllText(Path.Combine(home, "trace_net1.log")));
                Assert.False(File.Exists(Path.Combine(home, "trace_net2.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALDAVEL_HOME", savedHome);
                TALDAVELLoggerFactory.ResetConigProperties();
            }
        }

        [Fact]
        public void TextWriterLoggerKeepsToItsThreshold()
        {
            StringWriter writer = new StringWriter();
            TextWriterLogger logger = new TextWriterLogger(writer);
            // With WARNING as the threshold, the INFO log and the FINE trace are dropped. Only the
            // ERROR line reaches the writer, prefixed by its level.
            logger.LogLevelThreshold = Level.WARNING;

            logger.Log(Level.INFO, "Class", "Method", "info below threshold");
            logger.Trace(Level.FINE, TraceType.ENTER, "Class", "Method", "detail below threshold");
            logger.Log(Level.ERROR, "Class", "Method", "above threshold");

            Assert.DoesNotContain("below threshold", writer.ToString());
            Assert.Contains("ERROR: above threshold", writer.ToString());
        }

        [Fact]
        public void RelativeLogFileKeepsItsStream()
        {
            string fileName = "cybeza-relative-" + Guid.NewGuid().ToString("N") + ".log";
            // The logger keeps its open stream in the AppDomain data slot under this key. Reading
            // the slot after each write shows that the second Log reuses the first stream rather
            // than replacing it.
            string storeKey = typeof(FileLogger).FullName + ".FileStream";
            FileLogger logger = new FileLogger(fileName);
            try
            {
                logger.Log(Level.ERROR, "Class", "Method", "first");
                object stream = AppDomain.CurrentDomain.GetData(storeKey);
                logger.Log(Level.ERROR, "Class", "Method", "second");

                Assert.Same(stream, AppDomain.CurrentDomain.GetData(storeKey));
            }
            finally
            {
                // The relative file name resolves against the current working directory, which is
                // also where the delete looks.
                logger.Dispose();
                File.Delete(fileName);
            }
        }
    }
}
