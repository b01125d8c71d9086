/*
 * One country entry of a nodes list; the countries mapper fills only Country and Servers.
 */
namespace Hydra.Sdk.Backend.Misc
{
    public class VpnServerCountry
    {
        public string CarrierId { get; set; }
        public string Country { get; set; }
        public int Servers { get; set; }
        public string Token { get; set; }
    }
}
