/*
 * Maps a carrier rule's network type to a NetworkTypeRule over the matching Windows interface
 * types, passing the rule's Enable flag through as the connect decision.
 */
using System.Net.NetworkInformation;
using Backend.UserApi.Model.Network;

namespace Hydra.Sdk.Windows.Network.Rules
{
    /// <summary>
    /// Turns a carrier's network rule into a rule for the kind of interface it names.
    /// </summary>
    internal class ConnectionRulesFactory : IConnectionRuleFactory
    {
        public IConnectionRule Create(NetworkRuleBase rule)
        {
            switch (rule.Type)
            {
                case NetworkType.Wifi:
                    return new NetworkTypeRule(rule.Enable, NetworkInterfaceType.Wireless80211);
                case NetworkType.WWan:
                    // Both mobile broadband interface types count as WWan.
                    return new NetworkTypeRule(rule.Enable, NetworkInterfaceType.Wwanpp, NetworkInterfaceType.Wwanpp2);
                case NetworkType.Lan:
                    return new NetworkTypeRule(rule.Enable, NetworkInterfaceType.Ethernet, NetworkInterfaceType.GigabitEthernet, NetworkInterfaceType.FastEthernetT, NetworkInterfaceType.FastEthernetFx);
                default:
                    // Any other network type gives a rule without interface types, and that rule
                    // matches every non-null interface.
                    return new NetworkTypeRule(rule.Enable);
            }
        }
    }
}
