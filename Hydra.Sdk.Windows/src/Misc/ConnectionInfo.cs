using System;
using System.Net;
using Backend.UserApi.Model.Enums;
using Hydra.Sdk.Windows.Enum;

namespace Hydra.Sdk.Windows.Misc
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

        /// <summary>
        /// The backend's result when the attempt ended at a backend call.
        /// </summary>
        public ResponseResult ResponseResult { get; set; }

        public IPAddress ConnectedServer { get; set; }
    }
}
