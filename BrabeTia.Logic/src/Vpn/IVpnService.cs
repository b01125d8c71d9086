/*
 * Covers the VPN service's work: signing in with or without credentials, fetching the server
 * country list, and connecting, reconnecting and disconnecting. Connect and Reconnect take a
 * target country and return a nullable ServiceError. Events report wake-up, received country lists
 * and current server changes. Because it extends INetworkState, network status and
 * interface-saving calls come with it.
 */
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Vpn.Networks;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.Misc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrabeTia.Logic.Vpn
{
    public interface IVpnService : INetworkState
    {
        event EventHandler OnWakeup;

        event EventHandler<EventArgs<List<VpnServerCountry>>> CountriesReceivedEvent;

        event EventHandler<VpnCurrentServerChangedEventArgs> CurrentServerChanged;

        bool AwaitingNetwork { get; }

        Task<ServiceError?> Connect(VpnServerCountry targetCountry);

        Task Disconnect();

        Task<ServiceError?> Reconnect(VpnServerCountry targetCountry);

        Task<bool> LogOn(string email, string password);

        Task<bool> LogOn();

        Task FetchCountries();

        Task LogOffIfNecessary();
    }
}
