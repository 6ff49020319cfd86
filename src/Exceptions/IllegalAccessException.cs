/*
 * Declares a serializable application exception with the usual constructors for no message, a
 * message, or a message wrapping an inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CYBEZA.Exceptions
{
    /// <summary>
    /// Exception for signaling an illegal access.
    /// </summary>
    [Serializable]
    public class IllegalAccessException : ApplicationException
    {
        public IllegalAccessException() : base() { }
        public IllegalAccessException(string message) : base(message) { }
        public IllegalAccessException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Called by the runtime formatter when deserializing; the base restores the message and
        /// inner exception.
        /// </summary>
        protected IllegalAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
