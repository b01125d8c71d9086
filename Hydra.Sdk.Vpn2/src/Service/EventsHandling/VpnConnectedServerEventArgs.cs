/*
 * Connected-event data that also names the server. The executor fills Info through the object
 * initializer with the server's IP address.
 */
namespace Hydra.Sdk.Vpn2.Service.EventsHandling
{
    public class VpnConnectedServerEventArgs : VpnConnectedEventArgs
    {
        public VpnConnectedServerEventArgs()
        {
        }

        public VpnConnectedServerEventArgs(ConnectionInfo info)
        {
            Info = info;
        }
    }
}
