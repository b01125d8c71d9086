using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events.StartEvents
{
    /// <summary>
    /// Sent as "connection_start_detailed" after a connection or a failed connection attempt, with
    /// the network availability tests
    /// </summary>
    [DataContract]
    public class ConnectionStartDetailedEvent : BaseConnectionEvent
    {
        /// <summary>
        /// A share of passed network availability tests
        /// </summary>
        [DataMember(Name = "network_availability")]
        public string NetworkAvailability { get; set; }

        /// <summary>
        /// Network availability test results
        /// </summary>
        [DataMember(Name = "notes")]
        public ConnectionNotes Notes { get; set; }

        /// <summary>
        /// Client side connection settings
        /// </summary>
        [DataMember(Name = "client_connection_config")]
        public ClientConnectionConfig ClientConnectionConfig { get; set; }
    }
}
