/*
 * Serializes a SmartVpn value under "smart_vpn" inside a "client_connection_config" contract.
 */
using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    [DataContract(Name = "client_connection_config")]
    public class ClientConnectionConfig
    {
        [DataMember(Name = "smart_vpn")]
        public SmartVpn SmartVpn { get; set; }
    }
}
