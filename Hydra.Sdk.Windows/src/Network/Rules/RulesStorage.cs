/*
 * Keeps carriers' network rules in one dictionary keyed by carrier id, which starts empty.
 */
using System.Collections.Generic;
using Backend.UserApi.Model.Network;

namespace Hydra.Sdk.Windows.Network.Rules
{
    internal class RulesStorage : IConnectionRulesStorage
    {
        public IDictionary<string, List<NetworkRuleBase>> Rules { get; } = new Dictionary<string, List<NetworkRuleBase>>();
    }
}
