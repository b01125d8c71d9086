using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events.EndEvents
{
    /// <summary>
    /// Sent as "connection_end" when the VPN is disconnected
    /// </summary>
    [DataContract]
    public class ConnectionEndEvent : BaseConnectionEvent
    {
        /// <summary>
        /// A duration of connection (in milliseconds)
        /// </summary>
        [DataMember(Name = "duration")]
        public long Duration { get; set; }

        /// <summary>
        /// Traffic of the connection
        /// </summary>
        [DataMember(Name = "traffic")]
        public Traffic Traffic { get; set; }
    }
}
