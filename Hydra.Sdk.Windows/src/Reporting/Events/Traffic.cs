using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    /// <summary>
    /// Traffic of the connection
    /// </summary>
    [DataContract(Name = "traffic")]
    public class Traffic
    {
        /// <summary>
        /// Bytes received
        /// </summary>
        [DataMember(Name = "bytes_in")]
        public long BytesIn { get; set; }

        /// <summary>
        /// Bytes sent
        /// </summary>
        [DataMember(Name = "bytes_out")]
        public long BytesOut { get; set; }
    }
}
