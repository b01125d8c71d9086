/*
 * Immutable connect outcome: a success flag and a port, which VpnServiceTcpClient.Connect sets to
 * the events port or -1.
 */
namespace Hydra.Sdk.Windows.Vpn
{
    internal class VpnConnectionResult
    {
        public VpnConnectionResult(bool isSuccess, int port)
        {
            IsSuccess = isSuccess;
            Port = port;
        }

        public bool IsSuccess { get; }
        public int Port { get; }
    }
}
