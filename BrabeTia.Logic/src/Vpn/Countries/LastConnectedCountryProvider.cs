/*
 * Persists the last connected server country in application settings and rebuilds a
 * VpnServerCountry from those settings each time it is read.
 */
using Hydra.Sdk.Backend.Misc;

namespace BrabeTia.Logic.Vpn.Countries
{
    public class LastConnectedCountryProvider : ILastConnectedCountryProvider
    {
        /// <summary>
        /// Exists goes through the Country getter, which reads settings and builds a new object on
        /// every call.
        /// </summary>
        public bool Exists => Country != null;
        public VpnServerCountry Country
        {
            get
            {
                var country = Properties.Settings.Default.LastConnectedCountry;
                // An empty stored country code means nothing was saved; the stored carrier, token
                // and servers are then ignored.
                return string.IsNullOrEmpty(country)
                    ? null
                    : new VpnServerCountry
                    {
                        Country = country,
                        CarrierId = Properties.Settings.Default.LastConnectedCountryCarrier,
                        Token = Properties.Settings.Default.LastConnectedCountryToken,
                        Servers = Properties.Settings.Default.LastConnectedCountryServers
                    };
            }
        }

        public void SaveCountry(VpnServerCountry country)
        {
            // A country with a null or empty code is not stored, and the previously saved entry
            // stays in place.
            if (string.IsNullOrEmpty(country.Country)) return;

            Properties.Settings.Default.LastConnectedCountry = country.Country;
            Properties.Settings.Default.LastConnectedCountryCarrier = country.CarrierId;
            Properties.Settings.Default.LastConnectedCountryServers = country.Servers;
            Properties.Settings.Default.LastConnectedCountryToken = country.Token;
            // All four values are saved together, so the next Country read returns exactly this
            // set.
            Properties.Settings.Default.Save();
        }
    }
}
