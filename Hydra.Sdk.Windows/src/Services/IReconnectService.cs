using System;

namespace Hydra.Sdk.Windows.Services
{
    /// <summary>
    /// Checks the current network against the rules when the network changes.
    /// </summary>
    public interface IReconnectService : IRulesService, IMultiCarrierService
    {
        event EventHandler NetworkAppliedByRules;

        event EventHandler NetworkRejectedByRules;
    }
}
