/*
 * Checks the NetFilter driver tables that the service's firewall writes once
 * HydraServiceBootstrapper has built its container in this process. It permits the first adapter
 * with a gateway through IHydraConsumeFirewallRules, enables the kill switch through VpnClient,
 * and reads the tables back from the working directory with ServiceProcess.ReadNetFilterDriver.
 * Permit rules carry the adapter's local addresses in base64 and must come before the first block
 * rule, and disposing the permit removes them.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Hydra.Sdk.Windows.IoC;
using Newtonsoft.Json.Linq;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.NetFilter;
using WindowsService.Foundation.Vpn.Hydra;
using Xunit;

namespace WindowsService.Tests
{
    /// <summary>
    /// The firewall in this process, built by the service's own container; the NetFilter stand-in
    /// writes its tables to the working directory.
    /// </summary>
    public class FirewallTests
    {
        /// <summary>
        /// Values of the filteringFlag field in the rule table.
        /// </summary>
        private const int Allow = 0;
        private const int Block = 1;

        [Fact]
        public void PermittedAdapterIsAllowedAheadOfTheKillSwitchUntilWithdrawn()
        {
            HydraServiceBootstrapper.Bootstrap();
            // Set before VpnClient is resolved, so it is in place before the kill switch is built.
            HydraIoc.Container.Resolve<INetFilterSdkParameters>().DriverName = "netfilter2";
            var vpnClient = HydraIoc.Container.Resolve<VpnClient>();

            var adapter = NetworkInterface.GetAllNetworkInterfaces().First(x => x.GetIPProperties().GatewayAddresses.Any());
            // Base64 of the raw address bytes, sorted, to match the localIpAddress strings
            // regardless of order.
            var addresses = adapter.GetIPProperties().UnicastAddresses.Select(x => Convert.ToBase64String(x.Address.GetAddressBytes())).OrderBy(x => x);

            // Permitted before the firewall is up, as connect does when no kill switch is asked for.
            var permit = HydraIoc.Container.Resolve<IHydraConsumeFirewallRules>()
                .PermitNetworkAdapter(new NetworkInterfaceIndex(adapter.GetIPProperties().GetIPv4Properties().Index));
            vpnClient.EnableKillSwitch();

            // The rules are read in table order, so indexes show which rule comes first.
            var rules = ServiceProcess.ReadNetFilterDriver(Environment.CurrentDirectory)["rules"].ToList();
            var allowed = rules.Where(x => x["localIpAddress"].Type != JTokenType.Null).ToList();
            Assert.Equal(addresses, allowed.Select(x => (string)x["localIpAddress"]).OrderBy(x => x));
            Assert.All(allowed, x => Assert.Equal(Allow, (int)x["filteringFlag"]));
            var block = rules.FindIndex(x => (int)x["filteringFlag"] == Block);
            // Every permit rule must come before the first block rule.
            Assert.True(rules.IndexOf(allowed.Last()) < block);

            // Withdrawing the permit rewrites the tables without the address rules.
            permit.Dispose();

            rules = ServiceProcess.ReadNetFilterDriver(Environment.CurrentDirectory)["rules"].ToList();
            Assert.DoesNotContain(rules, x => x["localIpAddress"].Type != JTokenType.Null);
            Assert.Equal(Block, (int)rules.Last()["filteringFlag"]);
            // Only these four rules remain, and the last one blocks.
            Assert.Equal(4, rules.Count);
        }
    }
}
