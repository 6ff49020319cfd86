using System;

namespace CYBEZA.Logging
{
    /// <summary>
    /// Writes all logged events to a System.IO.TextWriter object.
    /// </summary>
    public class TextWriterLogger : Logger
    {
        /// <summary>
        /// Private, so every instance has to be built with a writer.
        /// </summary>
        private TextWriterLogger()
            : base()
        {
        }

        /// <summary>
        /// Create a TextWriterLogger.
        /// </summary>
        /// <param name="aTextWriter">A System.IO.TextWriter that all logged events will be written to.</param>
        public TextWriterLogger(System.IO.TextWriter aTextWriter)
            : this()
        {
            TextWriter = aTextWriter;
        }

        /// <summary>
        /// Gets or sets the TextWriter being written to.
        /// </summary>
        protected System.IO.TextWriter TextWriter
        {
            get { return _textWriter; }
            set { _textWriter = value; }
        }

        /// <inheritdoc />
        protected override bool WriteToLog(string s)
        {
            // Any write failure, including a null writer, is reported as false instead of thrown,
            // and the caller decides what follows.
            try
            {
                TextWriter.WriteLine(s);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Convenience method for creating a new TextWriterLogger that is associated with
        /// System.Console.Out.
        /// </summary>
        /// <returns>A new TextWriterLogger.</returns>
        public static TextWriterLogger NewConsoleLogger()
        {
            // Console.Out is read once here, so a later Console.SetOut does not redirect this
            // logger.
            return new TextWriterLogger(System.Console.Out);
        }

        private System.IO.TextWriter _textWriter;
    }
}
