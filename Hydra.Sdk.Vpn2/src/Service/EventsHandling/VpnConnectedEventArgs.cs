/*
 * Connection event data. The executor and the client set Info to a new, empty ConnectionInfo.
 */
using System;

namespace Hydra.Sdk.Vpn2.Service.EventsHandling
{
    public class VpnConnectedEventArgs : EventArgs
    {
        public ConnectionInfo Info { get; set; }
    }
}
