/*
 * Declares a serializable application exception with constructors for no message, a message, or a
 * message plus the failure that caused it.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CYBEZA.Exceptions
{
    /// <summary>
    /// Exception for signaling an error while accessing the registry.
    /// </summary>
    [Serializable]
    public class RegistryAccessException : ApplicationException
    {
        public RegistryAccessException() : base() { }
        public RegistryAccessException(string message) : base(message) { }
        public RegistryAccessException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Invoked when deserializing; the base constructor restores the stored exception state.
        /// </summary>
        protected RegistryAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
