using System.Net;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// One address of a domain with the state of the connection to it. A struct, so a missing
    /// entry reads as the default with a null Address.
    /// </summary>
    internal struct IPConnInfo
    {
        internal IPAddress Address { get; set; }

        internal ConnectionState State { get; set; }

        internal int ErrorDetail { get; set; }
    }
}
