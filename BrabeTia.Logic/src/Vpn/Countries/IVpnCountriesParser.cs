/*
 * Converts country codes to display names and server countries into VpnCountry models.
 */
using BrabeTia.Logic.Model;
using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Vpn.Countries
{
    public interface IVpnCountriesParser
    {
        string ToCountryName(string code);

        VpnCountry ToVpnCountry(VpnServerCountry serverCountry);
    }
}
