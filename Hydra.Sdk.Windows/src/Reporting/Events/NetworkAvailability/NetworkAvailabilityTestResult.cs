using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events.NetworkAvailability
{
    /// <summary>
    /// Result of one network availability test
    /// </summary>
    [DataContract]
    public class NetworkAvailabilityTestResult
    {
        /// <summary>
        /// A test type (value of NetworkAvailabilityTestType)
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The address the test probed last
        /// </summary>
        [DataMember(Name = "address")]
        public string Address { get; set; }

        /// <summary>
        /// A test result
        /// </summary>
        [DataMember(Name = "result")]
        public string Result { get; set; }
    }
}
