using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Vpn.Countries
{
    public interface ILastConnectedCountryProvider
    {
        /// <summary>
        /// True if the last country exists (was saved). False otherwise.
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// Read Exists first; its value is not defined when nothing was saved.
        /// </summary>
        VpnServerCountry Country { get; }

        void SaveCountry(VpnServerCountry country);
    }
}
