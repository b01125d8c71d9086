/*
 * The home screen view model, built on the shared base home view model. The constructor adds the
 * automatic country option and may select a country and connect straight away. It also subscribes
 * to connection state changes so the status panel hides while connected or connecting, and it
 * clears the first-launch flag.
 */
using System.Linq;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Model;
using BrabeTia.Logic.Settings;
using BrabeTia.Logic.Vpn;
using BrabeTia.Logic.Vpn.VpnState;
using BrabeTia.UI.ViewModel.Control;
using Prism.Regions;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.UI.Helpers.Analytics;

namespace TouchVpn.ViewModel.Control
{
    public class HomeControlViewModel : BaseHomeControlViewModel
    {
        private bool isStatusPanelVisible = true;

        public HomeControlViewModel(
            IRegionManager regionManager,
            ITrafficDataFormatter trafficDataFormatter,
            IAnalyticsSender analyticsSender,
            IVpnServicesProxy vpnServices,
            ICarrierAccessTokensProvider carrierAccessTokens) :
            base(regionManager, trafficDataFormatter, analyticsSender, vpnServices, carrierAccessTokens)
        {
            AppendAutomaticCountryOption();
            // This must run before IsFirstLaunch is cleared below, because the check for whether
            // to connect at once reads that flag.
            HandleConnectionPreferences();

            VpnServices.ConnectionStateChanged += VpnServicesOnConnectionStateChanged;

            if (AppSettings.IsFirstLaunch)
                AppSettings.IsFirstLaunch = false;
        }

        public bool IsStatusPanelVisible
        {
            get { return isStatusPanelVisible; }
            set { SetProperty(ref isStatusPanelVisible, value); }
        }

        private void HandleConnectionPreferences()
        {
            // With no countries loaded, no country is selected and no connection is attempted.
            if (VpnServices.Countries.Count == 0)
                return;

            if (AppSettings.IsConnected || AppSettings.IsFirstLaunch)
            {
                // Sets the field directly without raising change notification. This is safe here
                // because the code runs during construction, before any binding reads the
                // property.
                isStatusPanelVisible = false;

                // Prefers the country that was last connected. If no name matches, it falls back
                // to the first entry of VpnCountries, or null if that list is empty.
                SelectedProjectLocation = VpnCountries
                    .FirstOrDefault(e => e.CountryName == AppSettings.LastConnectedCountry) ??
                                          VpnCountries.FirstOrDefault();

                Connect();
            }
        }

        private void VpnServicesOnConnectionStateChanged(object sender, EventArgs<VpnConnectionState> eventArgs)
        {
            // A Connected or Connecting state hides the panel. Any other state, such as
            // Disconnected, shows it.
            IsStatusPanelVisible = eventArgs.Data != VpnConnectionState.Connected && eventArgs.Data != VpnConnectionState.Connecting;
        }
    }
}
