/*
 * Decides after each connection start or network change whether the current network interface
 * should be connected, raising NetworkAppliedByRules or NetworkRejectedByRules. Client-level rules
 * are tried first in ascending key order, then the rules stored for the current carrier; the first
 * rule that matches the interface decides, and if none matches a rejection is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Model.Network;
using Hydra.Sdk.Windows.Network;
using Hydra.Sdk.Windows.Network.Rules;

namespace Hydra.Sdk.Windows.Services
{
    internal class ReconnectService : IReconnectService, IRulesService, IMultiCarrierService
    {
        private readonly INetworkHelper networkHelper;
        private readonly IConnectionRulesStorage rulesStorage;
        private readonly SortedList<int, IConnectionRule> clientLevelRules;
        private readonly IConnectionRuleFactory ruleFactory;

        public event EventHandler NetworkAppliedByRules;

        public event EventHandler NetworkRejectedByRules;

        public ReconnectService(IDictionary<int, IConnectionRule> clientLevelRules, INetworkService networkService,
            INetworkHelper networkHelper, IConnectionRulesStorage rulesStorage, IConnectionRuleFactory ruleFactory)
        {
            this.networkHelper = networkHelper;
            this.rulesStorage = rulesStorage;
            this.ruleFactory = ruleFactory;
            // Copying into a SortedList fixes the check order by key, so a rule under key 1 is
            // tried before one under key 5.
            this.clientLevelRules = new SortedList<int, IConnectionRule>(clientLevelRules);
            networkService.ConnectionStarted += (s, e) => CheckCurrentNetwork();
            networkService.NetworkChanged += (s, e) => CheckCurrentNetwork();
        }

        #region IMultiCarrierService realisation

        public Carrier CurrentCarrier { get; set; }

        #endregion

        #region IReconectService realisation

        public void ForceCheck()
        {
            CheckCurrentNetwork();
        }

        public void ForceReconnect()
        {
            // Raises the applied event directly, without consulting any rule.
            NetworkAppliedByRules?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion

        private bool CheckRules(SortedList<int, IConnectionRule> rules)
        {
            foreach (var rule in rules)
            {
                // The current interface is read again for each rule rather than once per check.
                var currentNetwork = networkHelper.CurrentInterface;
                if (rule.Value.Matches(currentNetwork))
                {
                    if (rule.Value.ShouldConnect(currentNetwork))
                    {
                        NetworkAppliedByRules?.Invoke(this, System.EventArgs.Empty);
                    }
                    else
                    {
                        NetworkRejectedByRules?.Invoke(this, System.EventArgs.Empty);
                    }

                    // True means a rule matched and an event was raised, whatever its verdict, so
                    // later rule sets are not consulted.
                    return true;
                }
            }

            return false;
        }

        private SortedList<int, IConnectionRule> GetSdkRules()
        {
            SortedList<int, IConnectionRule> rules = new SortedList<int, IConnectionRule>();
            // With no carrier set, or no stored rules for its Id, the list is empty and
            // CheckCurrentNetwork ends in a rejection.
            if (CurrentCarrier != null && rulesStorage.Rules.TryGetValue(CurrentCarrier.Id, out List<NetworkRuleBase> carrierRules))
            {
                int i = 0;
                foreach (var rule in carrierRules)
                {
                    // Keys count up from 0, keeping the stored order of the carrier rules.
                    rules.Add(i++, ruleFactory.Create(rule));
                }
            }

            return rules;
        }

        private void CheckCurrentNetwork()
        {
            if (!clientLevelRules.Any() || !CheckRules(clientLevelRules))
            {
                var rules = GetSdkRules();
                if (!rules.Any() || !CheckRules(rules))
                {
                    NetworkRejectedByRules?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }
    }
}
