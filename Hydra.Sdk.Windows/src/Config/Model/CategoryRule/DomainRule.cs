using System.Collections.Generic;

namespace Hydra.Sdk.Windows.Config.Model.CategoryRule
{
    /// <summary>
    /// The domains of one fireshield category, as listed under "domains" in the fireshield config.
    /// </summary>
    internal class DomainRule
    {
        internal string Category { get; set; }

        internal List<string> DomainAddresses { get; set; }
    }
}
