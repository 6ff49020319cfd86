using System;
using System.IO;
using System.Text;

namespace CYBEZA.Logging
{
    /// <summary>
    /// Configurable logger that uses a file for writing log records.
    /// </summary>
    public class FileLogger : Logger, IDisposable
    {
        /// <summary>
        /// Store key for holding the FileLogger.FileStream object within the application domain data store.
        /// </summary>
        private static readonly string STORE_KEY = typeof(FileLogger).FullName + ".FileStream";

        /// <summary>
        /// The name of the file to which log messages are written.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Accessor property for the name of the file to which log messages are written.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        #region Constructors

        /// <summary>
        /// Protected default constructor. Effectively hidden from outside this class.
        /// </summary>
        protected FileLogger()
        {
        }

        /// <summary>
        /// Create a file logger to use the specified log file path
        /// </summary>
        /// <param name="fileName"></param>
        public FileLogger(string fileName)
            : this()
        {
            this.FileName = fileName;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Log file access objects are cached within an application domain data store.
        /// This method caches the log file access objects used to write log records.
        /// </summary>
        private FileStream CreateFileStream()
        {
            FileStream fs = null;
            // The stream is kept per application domain, so every FileLogger in the domain shares
            // one open file instead of opening its own.
            FileStream lastFS = AppDomain.CurrentDomain.GetData(STORE_KEY) as FileStream;

            // A closed stream reports CanWrite false, so after Dispose, or when this logger names
            // another file, a new stream replaces the cached one, which is closed. The stream's
            // name is a full path.
            if ((lastFS != null) && lastFS.CanWrite && (lastFS.Name.Equals(Path.GetFullPath(this.FileName))))
            {
                fs = lastFS;
            }
            else
            {
                if (lastFS != null)
                {
                    lastFS.Close();
                }
                // Append creates a missing file and writes at its end; ReadWrite sharing lets
                // others read and write the file while it is open.
                fs = new FileStream(this.FileName,
                                    FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                AppDomain.CurrentDomain.SetData(STORE_KEY, fs);
            }

            return fs;
        }

        /// <summary>
        /// Get the current file system context for logging to the file.
        /// Note: this method will cache the FileStream going forward.
        /// It creates the folder if it does not already exist.
        /// </summary>
        private FileStream GetFileStream()
        {
            // Only a missing folder is handled, and only once: if the retry fails, its exception
            // reaches the caller.
            try
            {
                //Try to create the file stream without trying to
                //check if the directory being logged to exists first
                return CreateFileStream();
            }
            catch (DirectoryNotFoundException)
            {
                //Create the directory the log lives in and try again.
                //NOTE: we let any other error pass through.

                Directory.CreateDirectory(new FileInfo(this.FileName).DirectoryName);
                
                return CreateFileStream();
            }
        }

        /// <summary>
        /// Get a stream writer for logging text to a file
        /// </summary>
        private StreamWriter GetStreamWriter()
        {
            // The UTF-8 byte order mark is written only when the stream is at position zero, so
            // only a new, empty file gets one.
            StreamWriter sw = new StreamWriter(this.GetFileStream(), Encoding.UTF8);
            // The writer is never flushed or closed after use, so each WriteLine must reach the
            // stream at once.
            sw.AutoFlush = true;
            return sw;
        }

        /// <summary>
        /// Get a file stream for writing log records.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static FileStream GetFileStream(string fileName)
        {
            // The temporary logger only selects the file; the returned stream is the shared cached
            // one for that name.
            return new FileLogger(fileName).GetFileStream();
        }

        /// <summary>
        /// Write the text to the log.
        /// </summary>
        /// <param name="s"></param>
        protected override bool WriteToLog(string s)
        {
            StreamWriter tw = null;

            // Any failure, including an unwritable path or a folder that cannot be created, is
            // reported as false instead of thrown.
            try
            {
                tw = GetStreamWriter();
                tw.WriteLine(s);
            }
            catch
            {
                //BAIL
                return false;
            }

            return true;
        }

        #region Destructor

        /// <summary>
        /// Dispose method should be called when this object goes out of scope.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup any lingering resources.
        /// Destructor will call with false.
        /// Caller normally should call with true.
        /// </summary>
        /// <param name="disposing"></param>
        private bool _disposed = false;
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only an explicit Dispose closes the stream; the finalizer leaves it untouched.
                if (disposing)
                {
                    // This closes the domain-wide stream for every logger sharing it, and the next
                    // write opens a fresh one. If the cached stream belongs to another file, that
                    // one is closed and this file's is opened here only to be closed.
                    this.GetFileStream().Close();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Destructor will be called during garbage collection.
        /// </summary>
        ~FileLogger()
        {
            Dispose(false);
        }

        #endregion Destructor

        #endregion Methods
    }
}
