/*
 * Holds in memory the selected server country, the fetched country list and a flag for whether the
 * countries with carrier data have been loaded. It does no work of its own.
 */
using System.Collections.Generic;
using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Vpn.Countries
{
    public class DefaultVpnCountriesStorage : IVpnCountriesStorage
    {
        public DefaultVpnCountriesStorage()
        {
            // Countries starts as an empty list rather than null.
            Countries = new List<VpnServerCountry>();
        }

        public VpnServerCountry CurrentCountry { get; set; }

        public List<VpnServerCountry> Countries { get; set; }

        public bool IsCountriesWithCarrierLoaded { get; set; }
    }
}
