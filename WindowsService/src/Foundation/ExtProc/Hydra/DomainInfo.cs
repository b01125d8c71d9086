using System.Collections.Generic;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// One host name the engine resolved, its resolution result and the addresses it tried.
    /// </summary>
    internal sealed class DomainInfo
    {
        internal string HostName { get; set; }

        internal DomainError Error { get; set; }

        internal ICollection<IPConnInfo> Addresses { get; set; }
    }
}
