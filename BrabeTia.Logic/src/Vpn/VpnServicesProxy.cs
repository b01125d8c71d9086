/*
 * Presents one facade over the VPN service, the country parser, the country storage and the state
 * and traffic mediators. Members delegate, and the constructor re-raises the inner components'
 * events from this object so subscribers attach in one place. Disconnect first marks the state as
 * disconnecting, waits a fixed delay and only then asks the service to disconnect.
 * ReconnectRequired is raised directly by OnReconnectRequired, not forwarded from the state
 * mediator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Model;
using BrabeTia.Logic.Vpn.Constants;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Notifications;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using Hydra.Sdk.Backend.Misc;
using ServiceError = Hydra.Sdk.Windows.Enum.ServiceError;
using Hydra.Sdk.Windows.Exceptions;
using Hydra.Sdk.Windows.Misc;

namespace BrabeTia.Logic.Vpn
{
    public class VpnServicesProxy : IVpnServicesProxy
	{
		public event EventHandler LogOffSuccessfulEvent;
		public event EventHandler OnWakeup;
		public event EventHandler<EventArgs<bool>> NetworkChangedEvent;
		public event EventHandler<EventArgs<List<VpnServerCountry>>> CountriesReceivedEvent;
		public event EventHandler<EventArgs<VpnConnectionState>> ConnectionStateChanged;
		public event EventHandler<EventArgs<HydraException>> ErrorOccurred;
		public event EventHandler<EventArgs> ReconnectRequired;
		public event EventHandler<EventArgs<VpnTraffic>> TrafficChanged;
		public event EventHandler<VpnCurrentServerChangedEventArgs> CurrentServerChanged;

	    /// <summary>
	    /// The service and both mediators must be non-null, because the constructor subscribes to
	    /// their events right away.
	    /// </summary>
	    public VpnServicesProxy(IVpnService service, IVpnCountriesParser parser, IVpnCountriesStorage storage, IVpnStateMediator stateMediator, IVpnTrafficMediator trafficMediator)
        {
            Service = service;
	        Parser = parser;
	        Storage = storage;
	        StateMediator = stateMediator;
	        TrafficMediator = trafficMediator;

	        // Forwarding keeps the original sender, so handlers receive the inner service or
	        // mediator as sender, not this proxy.
	        Service.CountriesReceivedEvent += (s, e) => CountriesReceivedEvent?.Invoke(s, e);
            Service.NetworkChangedEvent += (s, e) => NetworkChangedEvent?.Invoke(s, e);
            Service.OnWakeup += (s, e) => OnWakeup?.Invoke(s, e);
	        Service.CurrentServerChanged += (s, e) => CurrentServerChanged?.Invoke(s, e);
	        StateMediator.ConnectionStateChanged += (s, e) => ConnectionStateChanged?.Invoke(s, e);
	        StateMediator.ErrorOccurred += (s, e) => ErrorOccurred?.Invoke(s, e);
	        TrafficMediator.TrafficChanged += (s, e) => TrafficChanged?.Invoke(s, e);
        }

        public bool AwaitingNetwork => Service.AwaitingNetwork;

        /// <summary>
        /// Reads and writes go straight to storage, so anything else holding the same storage
        /// instance sees the change.
        /// </summary>
        public VpnServerCountry CurrentCountry
	    {
	        get => Storage.CurrentCountry;
	        set => Storage.CurrentCountry = value;
	    }

	    public List<VpnServerCountry> Countries
	    {
	        get => Storage.Countries;
	        set => Storage.Countries = value;
	    }

	    /// <summary>
	    /// Setting this goes through the state mediator, which raises ConnectionStateChanged only
	    /// on an actual change; this proxy then re-raises that event.
	    /// </summary>
	    public VpnConnectionState CurrentConnectionState
	    {
	        get => StateMediator.CurrentConnectionState;
		    set => StateMediator.CurrentConnectionState = value;
		}

	    public VpnTraffic CurrentTraffic
	    {
	        get => TrafficMediator.CurrentTraffic;
	        set => TrafficMediator.CurrentTraffic = value;
	    }

	    public bool Connected => Service.Connected;

	    private IVpnService Service { get; }

	    private IVpnCountriesParser Parser { get; }

	    private IVpnCountriesStorage Storage { get; }

	    private IVpnStateMediator StateMediator { get; }

	    private IVpnTrafficMediator TrafficMediator { get; }

        #region Network

        public void SaveTapInterface() => Service.SaveTapInterface();

        public string GetDefaultNetworkName() => Service.GetDefaultNetworkName();

        public void SaveCurrentInterfaceName() => Service.SaveCurrentInterfaceName();

        #endregion

        public Task<ServiceError?> Connect(VpnServerCountry targetCountry) => Service.Connect(targetCountry);

        /// <summary>
        /// The work runs on the thread pool, and the returned task completes after the service
        /// disconnect finishes. Disconnecting is set first, so subscribers see that state for the
        /// whole Timeouts.Disconnecting delay before the real disconnect starts.
        /// </summary>
        public Task Disconnect() => Task.Run(async () =>
        {
            CurrentConnectionState = VpnConnectionState.Disconnecting;

            await Task.Delay(Timeouts.Disconnecting);

            await Service.Disconnect();
        });

        public Task<ServiceError?> Reconnect(VpnServerCountry targetCountry) => Service.Reconnect(targetCountry);

        public Task<bool> LogOn(string email, string password) => Service.LogOn(email, password);

        public Task<bool> LogOn() => Service.LogOn();

        public Task FetchCountries() => Service.FetchCountries();

        public Task LogOffIfNecessary() => Service.LogOffIfNecessary();

        #region ICountriesParser

        public string ToCountryName(string code) => Parser.ToCountryName(code);

        public VpnCountry ToVpnCountry(VpnServerCountry serverCountry) => Parser.ToVpnCountry(serverCountry);

        #endregion

        #region IStatesMediator

        /// <summary>
        /// Errors go through the state mediator, whose ErrorOccurred event this proxy re-raises.
        /// </summary>
        public void OnError(HydraException exception) => StateMediator.OnError(exception);

        /// <summary>
        /// Raised here with this proxy as sender; the state mediator's own ReconnectRequired event
        /// plays no part.
        /// </summary>
        public void OnReconnectRequired() => ReconnectRequired?.Invoke(this, EventArgs.Empty);

        #endregion
    }
}
