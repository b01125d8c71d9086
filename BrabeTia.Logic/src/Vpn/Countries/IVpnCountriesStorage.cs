/*
 * Holds the selected server country and the list of available server countries, both readable and
 * settable.
 */
using Hydra.Sdk.Backend.Misc;
using System.Collections.Generic;

namespace BrabeTia.Logic.Vpn.Countries
{
    public interface IVpnCountriesStorage
    {
        VpnServerCountry CurrentCountry { get; set; }
        List<VpnServerCountry> Countries { get; set; }
    }
}
