using System.Collections.Generic;
using Backend.UserApi.Model.Network;

namespace Hydra.Sdk.Windows.Network.Rules
{
    /// <summary>
    /// The carriers' network rules, by carrier id.
    /// </summary>
    public interface IConnectionRulesStorage
    {
        IDictionary<string, List<NetworkRuleBase>> Rules { get; }
    }
}
