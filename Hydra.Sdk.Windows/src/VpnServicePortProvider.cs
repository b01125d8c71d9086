/*
 * Mutable holder for the loopback port that VpnServiceTcpClient connects to for commands.
 */
namespace Hydra.Sdk.Windows
{
    internal class VpnServicePortProvider
    {
        public int Port { get; set; }
    }
}
