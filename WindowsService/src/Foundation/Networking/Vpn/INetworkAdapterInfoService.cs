/*
 * Holds primary and tunnel adapter indexes, with an InfoChanged event and an Initialize call.
 */
using System;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Networking.Vpn
{
    internal interface INetworkAdapterInfoService
    {
        event EventHandler InfoChanged;

        NetworkInterfaceIndex PrimaryAdapterInterfaceIndex { get; }
        NetworkInterfaceIndex TunnelAdapterInterfaceIndex { get; }
        void Initialize();
    }
}
