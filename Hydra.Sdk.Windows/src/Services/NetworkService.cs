/*
 * Tracks whether the backend is reachable and turns network address changes into
 * ConnectionStarted, ConnectionStopped or NetworkChanged events. Each change waits a second,
 * probes the backend through IsVpnAsync, and compares the state before and after the probe; only
 * one probe runs at a time, and changes arriving meanwhile are dropped. StopService, StartService
 * and StartServiceDelayed toggle a flag that suppresses events, and the constructor starts the
 * first probe in the background.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Windows.Services
{
    internal class NetworkService : INetworkService
    {
        private readonly IBackendService backendService;
        private readonly IBackendConfigurationProvider backendConfiguration;
        /// <summary>
        /// Volatile flags are read and written from timer and event threads without locks;
        /// checkStarted is taken atomically.
        /// </summary>
        private volatile bool connected;
        private volatile bool skipConnectionEvents;
        private int checkStarted;
        /// <summary>
        /// Counts address-change notifications so StartServiceDelayed can wait for them.
        /// </summary>
        private volatile short eventCount;

        public event EventHandler ConnectionStarted;

        public event EventHandler ConnectionStopped;

        public event EventHandler NetworkChanged;

        public NetworkService(IBackendService backendService, IBackendConfigurationProvider backendConfiguration)
        {
            this.backendService = backendService;
            this.backendConfiguration = backendConfiguration;
            connected = false;
            skipConnectionEvents = false;
            Task.Run(CheckInternetConnection);
            NetworkChange.NetworkAddressChanged += (s, e) => HandleNetworkChanged();
        }

        public void StopService()
        {
            skipConnectionEvents = true;
        }

        public void StartService()
        {
            skipConnectionEvents = false;
        }

        public async Task StartServiceDelayed()
        {
            HydraLogger.Trace($"GetType | StartServiceDelayed");
            eventCount = 0;
            int counter = 0;
            // Waits until exactly two changes have arrived or about 5 seconds have passed (51
            // polls of 100 ms), then re-enables events either way.
            while (eventCount != 2)
            {
                await Task.Delay(100).ConfigureAwait(false);
                counter++;
                if (counter > 50)
                {
                    break;
                }
            }

            skipConnectionEvents = false;
        }

        private async void HandleNetworkChanged()
        {
            eventCount++;

            if (skipConnectionEvents)
            {
                return;
            }

            // Only the caller that flips the flag from 0 to 1 runs the check; others return at
            // once until it is reset at the end.
            if (Interlocked.Exchange(ref checkStarted, 1) == 1)
            {
                return;
            }

            bool previousConnectionStatus = connected;
            await Task.Delay(1000).ConfigureAwait(false);
            await CheckInternetConnection().ConfigureAwait(false);
            RaiseConnectionEvent(previousConnectionStatus, connected);
            Interlocked.Exchange(ref checkStarted, 0);
        }

        /// <summary>
        /// Raises the connection event.
        /// </summary>
        /// <param name="oldConnectionState">if set to <c>true</c> [old connection state].</param>
        /// <param name="newConnectionState">if set to <c>true</c> [new connection state].</param>
        private void RaiseConnectionEvent(bool oldConnectionState, bool newConnectionState)
        {
            // Checked again here because events may have been suppressed while the probe ran.
            if (skipConnectionEvents)
            {
                return;
            }

            // Both states true means the network changed while staying connected; both false
            // raises nothing.
            if (oldConnectionState && newConnectionState)
            {
                NetworkChanged?.Invoke(this, System.EventArgs.Empty);
                return;
            }

            if (oldConnectionState)
            {
                ConnectionStopped?.Invoke(this, System.EventArgs.Empty);
                return;
            }

            if (newConnectionState)
            {
                ConnectionStarted?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private async Task CheckInternetConnection()
        {
            connected = await Ping().ConfigureAwait(false);
        }

        private async Task<bool> Ping()
        {
            int counter = 0;
            // Up to 10 attempts 3 seconds apart, so an unreachable backend takes at least about 30
            // seconds to report false; the first success returns true at once.
            while (counter < 10)
            {
                if ((await backendService.IsVpnAsync().ConfigureAwait(false)).IsSuccess)
                {
                    return true;
                }
                await Task.Delay(3000).ConfigureAwait(false);
                counter++;
            }

            return false;
        }
    }
}
