using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CYBEZA.Exceptions
{
    /// <summary>
    /// Exception for signaling that the report viewer could not be found.
    /// </summary>
    [Serializable]
    public class ReportViewerNotFoundException : ApplicationException
    {
        public ReportViewerNotFoundException() : base() { }
        public ReportViewerNotFoundException(string message) : base(message) { }
        public ReportViewerNotFoundException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed for [Serializable], so the exception can be rebuilt after crossing an application
        /// domain or being deserialized.
        /// </summary>
        protected ReportViewerNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
