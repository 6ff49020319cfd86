using System;
using System.Runtime.Serialization;

namespace CYBEZA.Exceptions
{
    /// <summary>
    /// Exception for signaling that the data source cannot be used.
    /// </summary>
    [Serializable]
    public class DataSourceInvalidException : ApplicationException
    {
        public DataSourceInvalidException() : base() { }
        public DataSourceInvalidException(string message) : base(message) { }
        public DataSourceInvalidException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed for [Serializable], so the exception can be rebuilt after crossing an application
        /// domain or deserialization.
        /// </summary>
        protected DataSourceInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
