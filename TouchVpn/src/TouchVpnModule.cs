/*
 * A Prism module that registers the app's controls as navigable views and places the title bar in
 * its region. It then runs startup steps one after another: an update check, a log-on if no
 * carrier tokens exist, and fetching the country list. Only after these does it navigate to the
 * home view. Initialize is async void, so Prism regains control at the first await, and exceptions
 * from later steps do not reach the caller.
 */
using System.Reflection;
using BrabeTia.Logic;
using BrabeTia.Logic.Vpn;
using BrabeTia.Update;
using BrabeTia.UI.Extensions;
using Microsoft.Practices.Unity;
using Prism.Modularity;
using Prism.Regions;
using System.Threading.Tasks;

namespace TouchVpn
{
    using Control;

    internal class TouchVpnModule : IModule
    {
        private readonly IRegionManager regionManager;
        private readonly IUnityContainer unityContainer;
        /// <summary>
        /// This field is typed as IVpnService but is given the IVpnServicesProxy passed to the
        /// constructor.
        /// </summary>
        private readonly IVpnService vpnServices;
        private readonly IUpdateService updateService;

        public TouchVpnModule(
            IRegionManager regionManager,
            IUnityContainer unityContainer,
            IVpnServicesProxy vpnServices,
            IUpdateService updateService)
        {
            this.regionManager = regionManager;
            this.unityContainer = unityContainer;
            this.vpnServices = vpnServices;
            this.updateService = updateService;
        }

        public async void Initialize()
        {
            RegisterControl<HomeControl>();
            RegisterControl<AboutControl>();
            RegisterControl<FeedbackControl>();
            RegisterControl<TermsControl>();
            RegisterControl<PrivacyControl>();

            regionManager.RegisterViewWithRegion("TitleBarRegion", typeof(TitleBar));

            await IntializeAsync();


            // The home view opens only after the update check, the log-on and the country fetch
            // have completed.
            regionManager.Navigate(typeof(HomeControl));
        }

        private async Task CheckForUpdates()
        {
            var myAssembly = Assembly.GetExecutingAssembly();
            await updateService.CheckForUpdates(myAssembly);
        }

        private async Task IntializeAsync()
        {
            await CheckForUpdates();
            await Login();
            await vpnServices.FetchCountries();
        }

        private async Task Login()
        {
            var carrierAccessTokensProvider = unityContainer.Resolve<ICarrierAccessTokensProvider>();

            // A log-on happens only when the provider has no tokens, whether the collection is
            // null or empty. Existing tokens are reused.
            if (carrierAccessTokensProvider.CarrierAccessTokens == null || carrierAccessTokensProvider.CarrierAccessTokens.Count == 0)
            {
                await vpnServices.LogOn();
            }
        }

        private void RegisterControl<TControl>() where TControl : System.Windows.Controls.Control
        {
            // A named registration keyed by the control's full type name. Resolving object with
            // that name creates a new control of that type.
            unityContainer.RegisterType<object, TControl>(typeof(TControl).FullName);
        }
    }
}
