/*
 * Exception type with the standard constructor set, so it can be thrown bare, with a message,
 * wrapping an inner exception, or rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace BrabeTia.Logic.Exception
{
    [Serializable]
    public class BusinessLayerException : System.Exception
    {
        public BusinessLayerException()
        {
        }

        public BusinessLayerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception is written as System.Exception because, inside the BrabeTia.Logic.Exception
        /// namespace, the bare name would resolve to that namespace.
        /// </summary>
        public BusinessLayerException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that rebuilds the exception's state from stored data.
        /// </summary>
        protected BusinessLayerException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
