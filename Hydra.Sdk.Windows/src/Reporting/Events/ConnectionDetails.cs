using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    /// <summary>
    /// Represents connection details, like server domain, IP and connection duration
    /// </summary>
    public class ConnectionDetails
    {
        /// <summary>
        /// A server domain (FQDN)
        /// </summary>
        [DataMember(Name = "server_domain")]
        public string ServerDomain { get; set; }
        /// <summary>
        /// A server IP
        /// </summary>
        [DataMember(Name = "server_ip")]
        public string ServerIp { get; set; }
        /// <summary>
        /// A server connection port
        /// </summary>
        [DataMember(Name = "server_port")]
        public int ServerPort { get; set; }
        /// <summary>
        /// A duration of connection (in milliseconds)
        /// </summary>
        [DataMember(Name = "duration")]
        public int Duration { get; set; }
        /// <summary>
        /// A server response code 
        /// </summary>
        [DataMember(Name = "error_code")]
        public int ErrorCode { get; set; }
    }
}
