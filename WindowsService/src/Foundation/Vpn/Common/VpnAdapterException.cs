/*
 * Exception for packet-adapter failures that carries a NetworkAdapterStatus and, when built from
 * one, a message derived from that status by GetMessage. Constructors that take only a message,
 * and the serialization constructor, leave AdapterStatus at its Invalid initializer.
 */
using System;
using System.Runtime.Serialization;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Vpn.Common
{
    [Serializable]
    internal class VpnAdapterException : VpnException
    {
        internal VpnAdapterException()
            : this(NetworkAdapterStatus.Invalid)
        {
        }

        [DataMember]
        internal NetworkAdapterStatus AdapterStatus { get; } = NetworkAdapterStatus.Invalid;

        internal VpnAdapterException(NetworkAdapterStatus status)
            : base(GetMessage(status))
        {
            AdapterStatus = status;
        }

        internal VpnAdapterException(NetworkAdapterStatus status, Exception innerException)
            : base(GetMessage(status), innerException)
        {
            AdapterStatus = status;
        }

        internal VpnAdapterException(NetworkAdapterStatus status, string message, Exception innerException)
            : base(GetMessage(status, message), innerException)
        {
            AdapterStatus = status;
        }

        internal VpnAdapterException(string message)
            : base(message)
        { }

        internal VpnAdapterException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// AdapterStatus is not read from info here, so a deserialized instance reports Invalid
        /// whatever status it was thrown with.
        /// </summary>
        protected VpnAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Maps a status to fixed text; Invalid and every status not listed below fall through to
        /// the default "Failed to initialize Packet Device." message.
        /// </summary>
        private static string GetMessage(NetworkAdapterStatus status)
        {
            string result = "Failed to initialize Packet Device.";
            switch (status)
            {
                case NetworkAdapterStatus.Removed:
                    result = "Adapter is not installed.";
                    break;
                case NetworkAdapterStatus.Busy:
                    result = "Adapter is busy.";
                    break;
                case NetworkAdapterStatus.Disabled:
                    result = "Adapter is disabled.";
                    break;
                case NetworkAdapterStatus.HardwareDisabled:
                    result = "Adapter hardware is disabled.";
                    break;
                case NetworkAdapterStatus.IPCollision:
                    result = "Adapter IP is already assigned to another adapter.";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Appends the caller's text after one space, so Busy with "Retry later." gives "Adapter is
        /// busy. Retry later."; a null message leaves a trailing space.
        /// </summary>
        private static string GetMessage(NetworkAdapterStatus status, string message)
        {
            return GetMessage(status) + " " + message;
        }
    }
}
