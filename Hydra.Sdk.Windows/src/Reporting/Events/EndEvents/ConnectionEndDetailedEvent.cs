using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events.EndEvents
{
    /// <summary>
    /// Sent as "connection_end_detailed" after a clean disconnect, with the network availability
    /// tests
    /// </summary>
    [DataContract]
    public class ConnectionEndDetailedEvent : BaseConnectionEvent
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
    }
}
