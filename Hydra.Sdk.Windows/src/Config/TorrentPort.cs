/*
 * Newtonsoft.Json models for a torrent port entry under the keys "port-range", "port" and "proto",
 * where PortRange holds the low and high bounds.
 */
using Newtonsoft.Json;

namespace Hydra.Sdk.Windows.Config
{
    internal class PortRange
    {
        [JsonProperty("low")]
        public int Low { get; set; }

        [JsonProperty("high")]
        public int High { get; set; }
    }

    internal class TorrentPort
    {
        [JsonProperty("port-range")]
        public PortRange PortRange { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("proto")]
        public string Proto { get; set; }
    }
}
