using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    /// <summary>
    /// Bypass settings of the connection
    /// </summary>
    [DataContract(Name = "smart_vpn")]
    public class SmartVpn
    {
        /// <summary>
        /// A number of bypassed applications
        /// </summary>
        [DataMember(Name = "bypass_apps")]
        public int BypassApps { get; set; }

        /// <summary>
        /// A number of bypassed domains
        /// </summary>
        [DataMember(Name = "bypass_domains")]
        public int BypassDomains { get; set; }

        /// <summary>
        /// A flag that represents bypass option
        /// </summary>
        [DataMember(Name = "bypass_enabled")]
        public bool BypassEnabled { get; set; }
    }
}
