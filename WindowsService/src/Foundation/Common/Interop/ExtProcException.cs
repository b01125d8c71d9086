/*
 * An ExternalException subtype with the usual constructor set. The error-code overload carries a
 * native error code, and the protected constructor lets the serializer rebuild instances.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace WindowsService.Foundation.Common.Interop
{
    [Serializable]
    internal class ExtProcException : ExternalException
    {
        internal ExtProcException() { }


        internal ExtProcException(string message) : base(message) { }


        internal ExtProcException(string message, Exception inner) : base(message, inner) { }


        internal ExtProcException(string message, int errorCode) : base(message, errorCode) { }


        /// <summary>
        /// The serialization constructor used when a [Serializable] exception is deserialized.
        /// </summary>
        protected ExtProcException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
