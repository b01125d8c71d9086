using System;
using System.Net;
using Hydra.Sdk.Common.Enum;

namespace Hydra.Sdk.Vpn2.Service
{
    /// <summary>
    /// Result of a connect attempt; an empty instance means the launch started without error.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo()
        {
        }

        public ConnectionInfo(IPAddress connectedServer)
        {
            ConnectedServer = connectedServer;
        }

        public ServiceError? ServiceError { get; set; }
        public Exception ConnectionException { get; set; }

        public IPAddress ConnectedServer { get; set; }
    }
}
