/*
 * Data-contract wrapper for a list of plugin chain rules, which starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Config.Model.PluginChain
{
    [DataContract]
    internal class PluginChain
    {
        internal PluginChain()
        {
            PluginChainRules = new List<PluginChainRule>();
        }

        /// <summary>
        /// With no Name given, the property name itself is used as the serialized key.
        /// </summary>
        [DataMember]
        internal List<PluginChainRule> PluginChainRules { get; set; }
    }
}
