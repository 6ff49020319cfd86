using System;
using System.IO;

namespace CYBEZA.Logging
{
    /// <summary>
    /// Writes to generation 0 of a file pattern; when that file passes the size limit the
    /// generations are shifted up and the oldest past the file count is dropped.
    /// </summary>
    public class RollingFileLogger : FileLogger
    {
        private RollOverSizeStrategy _strategy;

        public RollingFileLogger(RollOverSizeStrategy strategy)
            : base(strategy.FileName(0))
        {
            _strategy = strategy;
        }

        protected override bool WriteToLog(string s)
        {
            try
            {
                if (File.Exists(FileName) && new FileInfo(FileName).Length > _strategy.MaxSize)
                {
                    RollOver();
                }
            }
            catch
            {
                return false;
            }
            return base.WriteToLog(s);
        }

        private void RollOver()
        {
            GetFileStream(FileName).Close();
            File.Delete(_strategy.FileName(_strategy.MaxFiles - 1));
            for (int generation = _strategy.MaxFiles - 2; generation >= 0; generation--)
            {
                if (File.Exists(_strategy.FileName(generation)))
                {
                    File.Move(_strategy.FileName(generation), _strategy.FileName(generation + 1));
                }
            }
        }

        /// <summary>
        /// File pattern with {0} for the generation, the number of files kept and the size in
        /// bytes past which generation 0 is rolled over.
        /// </summary>
        public class RollOverSizeStrategy
        {
            private string _pattern;
            private int _maxFiles;
            private int _maxSize;

            public RollOverSizeStrategy(string pattern, int maxFiles, int maxSize)
            {
                _pattern = pattern;
                _maxFiles = maxFiles;
                _maxSize = maxSize;
            }

            public int MaxFiles
            {
                get { return _maxFiles; }
            }

            public int MaxSize
            {
                get { return _maxSize; }
            }

            public string FileName(int generation)
            {
                return string.Format(_pattern, generation);
            }
        }
    }
}
