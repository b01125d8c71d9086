using System.Collections.Generic;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// The engine's domains split into those it reached and those it failed to reach.
    /// </summary>
    internal sealed class ConnectionInfo
    {
        internal ICollection<DomainInfo> Connected { get; set; }

        internal ICollection<DomainInfo> Failed { get; set; }
    }
}
