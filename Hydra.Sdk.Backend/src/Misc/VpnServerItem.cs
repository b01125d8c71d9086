/*
 * One VPN server entry: name, address, port and country, all as strings.
 */
namespace Hydra.Sdk.Backend.Misc
{
    public class VpnServerItem
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Port { get; set; }
        public string Country { get; set; }
    }
}
