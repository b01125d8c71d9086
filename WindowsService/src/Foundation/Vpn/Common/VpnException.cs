using System;
using System.Runtime.Serialization;

namespace WindowsService.Foundation.Vpn.Common
{
    /// <summary>
    /// Base of the VPN failures; the protected constructor supports serialization.
    /// </summary>
    [Serializable]
    internal class VpnException : Exception
    {
        internal VpnException(string message)
            : base(message)
        {
        }

        internal VpnException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected VpnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
