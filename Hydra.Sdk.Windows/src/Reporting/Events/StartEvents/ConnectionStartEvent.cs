using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events.StartEvents
{
    /// <summary>
    /// Sent as "connection_start" when the VPN is connected
    /// </summary>
    [DataContract]
    public class ConnectionStartEvent : BaseConnectionEvent
    {
        /// <summary>
        /// A duration of connection attempt (in milliseconds)
        /// </summary>
        [DataMember(Name = "duration")]
        public long Duration { get; set; }

        /// <summary>
        /// Client side connection settings
        /// </summary>
        [DataMember(Name = "client_connection_config")]
        public ClientConnectionConfig ClientConnectionConfig { get; set; }
    }
}
