using System.Collections.Generic;
using Backend.UserApi.Model.Provide;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Misc
{
    /// <summary>
    /// Credentials reply that also lists servers, client address and validity window; times stay
    /// unparsed strings.
    /// </summary>
    public class VpnProvideCredentials : VpnCredentials
    {
        [JsonProperty("client_ip")]
        public string ClientIp { get; set; }
        [JsonProperty("servers")]
        public List<VpnServerItem> Servers { get; set; }
        [JsonProperty("create_time")]
        public string CreateTime { get; set; }
        [JsonProperty("expire_time")]
        public string ExpireTime { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Engine config patch; its data is left out when the asked config version is current.
        /// </summary>
        [JsonProperty("config")]
        public Config Config { get; set; }
    }
}
