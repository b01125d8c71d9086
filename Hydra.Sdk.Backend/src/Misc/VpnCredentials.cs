/*
 * Holds credentials deserialized from a backend body. JSON names match the property names except
 * hydra_cert. JsonData holds the raw body; the mappers set it, not the serializer.
 */
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Misc
{
    public class VpnCredentials
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Protocol { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public bool Cert { get; set; }

        [JsonProperty("hydra_cert")]
        public string HydraCert { get; set; }

        [JsonIgnore]
        public string JsonData { get; set; }
    }
}
