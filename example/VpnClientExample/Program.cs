/*
 * Runs a console session against the VPN services proxy. Main sets up NLog, builds the container
 * and blocks on RunAsync, whose int becomes the exit code. RunAsync signs in only when no carrier
 * token is kept, prints each country the fetch raises and stops with 0 when no country is given.
 * Otherwise it returns 1 when the code is not in the fetched list or when Connect returns an
 * error, and 0 after connecting and then disconnecting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Logger;
using BrabeTia.Logic.Configuration.BackEndConfiguration;
using BrabeTia.Logic.Vpn;
using BrabeTia.Logic.Vpn.Traffic;
using Unity;

namespace VpnClientExample
{
    /// <summary>
    /// Starts the app's logic without its UI: signs in when no token is kept, lists the countries,
    /// then connects to the country named on the command line, prints states and traffic, and
    /// disconnects a connection that came up.
    ///
    /// Usage: mono VpnClientExample.exe [country code]
    /// </summary>
    public static class Program
    {
        private const string ServiceName = "VpnClientService";

        public static int Main(string[] args)
        {
            NLogConfiguration.InitLoggerConfig();
            var container = ClientBootstrapper.CreateContainer(ServiceName, BackEndConfig.CarrierId, BackEndConfig.Address);

            // GetAwaiter().GetResult() blocks until RunAsync ends and rethrows its exception
            // unwrapped rather than as an AggregateException. args.FirstOrDefault() gives null
            // when no argument is passed, and RunAsync takes that to mean list only.
            return RunAsync(container, args.FirstOrDefault()).GetAwaiter().GetResult();
        }

        private static async Task<int> RunAsync(IUnityContainer container, string countryCode)
        {
            var vpnServices = container.Resolve<IVpnServicesProxy>();
            var tokens = container.Resolve<ICarrierAccessTokensProvider>();
            var formatter = container.Resolve<ITrafficDataFormatter>();

            // A null or empty token collection counts as signed out. The LogOn result is only
            // printed, so a failed sign-in still goes on to fetch countries.
            if (tokens.CarrierAccessTokens == null || tokens.CarrierAccessTokens.Count == 0)
            {
                Console.WriteLine(await vpnServices.LogOn() ? "Signed in" : "Sign-in failed");
            }

            // The handler is attached before the fetch is awaited, so it sees any list the fetch
            // raises. Each line holds the code, its name, the server count and the carrier,
            // separated by tabs.
            vpnServices.CountriesReceivedEvent += (sender, e) =>
            {
                foreach (var country in e.Data)
                {
                    Console.WriteLine($"{country.Country}\t{vpnServices.ToCountryName(country.Country)}\t{country.Servers} servers\t{country.CarrierId}");
                }
            };
            await vpnServices.FetchCountries();

            if (countryCode == null)
            {
                return 0;
            }

            // Uses the Countries list left by the fetch, compared with ordinal ==, so case must
            // match: "de" does not find "DE".
            var target = vpnServices.Countries.FirstOrDefault(x => x.Country == countryCode);
            if (target == null)
            {
                Console.WriteLine($"No servers in {countryCode}");
                return 1;
            }

            // The state and traffic handlers are added only when a connection is about to be
            // tried, so the listing path prints neither.
            vpnServices.ConnectionStateChanged += (sender, e) => Console.WriteLine($"State: {e.Data}");
            vpnServices.TrafficChanged += (sender, e) =>
                Console.WriteLine($"Traffic: {formatter.Format(e.Data.BytesReceived)} received, {formatter.Format(e.Data.BytesSent)} sent");

            // A non-null result is treated as failure and printed with exit code 1; null is taken
            // as connected.
            var error = await vpnServices.Connect(target);
            if (error != null)
            {
                Console.WriteLine($"Not connected: {error}");
                return 1;
            }

            Console.WriteLine("Connected");
            // Disconnect is awaited before 0 is returned, so it completes before Main returns.
            await vpnServices.Disconnect();
            return 0;
        }
    }
}
