/*
 * Data-contract model of the fireshield settings in a config patch. Lists start empty, so code
 * that builds a patch can add to them without null checks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Hydra.Sdk.Windows.Config.Model.Categorization;
using Hydra.Sdk.Windows.Config.Model.CategoryRule;
using Hydra.Sdk.Windows.Config.Model.PluginChain;

namespace Hydra.Sdk.Windows.Config.Model
{
    [DataContract]
    internal class FireshieldPatch
    {
        internal FireshieldPatch()
        {
            // These lists are filled by the constructor, so they are non-null whenever an instance
            // comes from new.
            Services = new List<string>();
            Categories = new List<CategoryType>();
            DomainRules = new List<DomainRule>();
        }

        [DataMember( Name = "enabled" )]
        internal bool Enabled { get; set; }

        [DataMember( Name = "services" )]
        internal List<string> Services { get; set; }

        [DataMember( Name = "alert_page" )]
        internal AlertPage AlertPage { get; set; }

        [DataMember( Name = "categories" )]
        internal List<CategoryType> Categories { get; set; }

        /// <summary>
        /// Without a DataMember attribute, DomainRules is left out of data-contract serialization
        /// and can only be set in code.
        /// </summary>
        internal List<DomainRule> DomainRules { get; set; }
    }
}
