using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Model
{
    /// <summary>
    /// A country of the SDK with the name shown for it.
    /// </summary>
    public class VpnCountry
    {
        public VpnServerCountry ServerModel { get; set; }

        public string CountryName { get; set; }
    }
}
