/*
 * Builds a connection rule from one network rule of a carrier.
 */
using Backend.UserApi.Model.Network;

namespace Hydra.Sdk.Windows.Network.Rules
{
    public interface IConnectionRuleFactory
    {
        IConnectionRule Create(NetworkRuleBase rule);
    }
}
