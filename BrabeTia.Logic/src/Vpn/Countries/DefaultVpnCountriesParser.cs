/*
 * Turns server country records into display models by resolving their country codes to English
 * names through .NET RegionInfo.
 */
using System;
using System.Globalization;
using BrabeTia.Logic.Model;
using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Vpn.Countries
{
    /// <summary>
    /// Implements <see cref="IVpnCountriesParser" />.
    /// </summary>
    public class DefaultVpnCountriesParser : IVpnCountriesParser
    {
        public virtual string ToCountryName(string code)
        {
            // A null, empty or whitespace code gives an empty name and never reaches RegionInfo.
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }

            try
            {
                var regionInfo = new RegionInfo(code);
                return regionInfo.EnglishName;
            }
            catch (ArgumentException)
            {
                // RegionInfo throws ArgumentException for a code it does not accept. The raw code
                // is then used as the displayed name.
                return code;
            }
        }

        public virtual VpnCountry ToVpnCountry(VpnServerCountry serverCountry)
        {
            if (serverCountry == null) throw new ArgumentNullException(nameof(serverCountry));

            // CountryName comes from the virtual ToCountryName, so a subclass that overrides it
            // also changes the names produced here.
            return new VpnCountry
            {
                ServerModel = serverCountry,
                CountryName = ToCountryName(serverCountry.Country)
            };
        }
    }
}
