using System.Collections.Generic;
using System.Runtime.Serialization;
using Hydra.Sdk.Windows.Reporting.Events.NetworkAvailability;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    /// <summary>
    /// Contains additional notes in the connection associate messages
    /// </summary>
    [DataContract(Name = "notes")]
    public class ConnectionNotes
    {
        /// <summary>
        /// A null list serializes as null rather than an empty array.
        /// </summary>
        [DataMember(Name = "network_availability_test")]
        public List<NetworkAvailabilityTestResult> NetworkAvailabilityTest {get; set; }
    }
}
