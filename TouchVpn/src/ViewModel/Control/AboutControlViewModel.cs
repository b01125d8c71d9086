/*
 * The view model behind the about screen. It exposes a theme toggle backed by the shared theme
 * manager and the version of the executing assembly. It also offers two commands, each of which
 * records an analytics event and then navigates to the terms or the privacy control.
 */
using System.Reflection;
using BrabeTia.Logic.Helper;
using BrabeTia.UI.Control;
using BrabeTia.UI.Control.Notification;
using BrabeTia.UI.Extensions;
using BrabeTia.UI.Helpers.Analytics;
using BrabeTia.UI.Styles;
using BrabeTia.UI.ViewModel.Control;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Input;
using TouchVpn.Control;

namespace TouchVpn.ViewModel.Control
{
    public class AboutControlViewModel : BaseViewModel
    {
        private readonly IThemeManager themeManager;
        private readonly IAnalyticsSender analyticsSender;
        private readonly IRegionManager regionManager;
        private readonly Assembly assembly;

        private ICommand navigateTermsCommand;
        private ICommand navigatePrivacyCommand;

        public AboutControlViewModel(
            IThemeManager themeManager, 
            IRegionManager regionManager,
            IAnalyticsSender analyticsSender)
        {
            this.themeManager = themeManager;
            this.analyticsSender = analyticsSender;
            this.regionManager = regionManager;

            // The assembly is captured once, in the constructor. It is the assembly that contains
            // this class, and Version reads from it.
            assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// A nullable bool suits a toggle binding, but the getter only ever returns true or false.
        /// </summary>
        public bool? IsDarkTheme
        {
            get { return themeManager.CurrentTheme == Theme.DarkTheme; }
            set
            {
                // Both null and true select the dark theme. Only false selects the light theme.
                themeManager.CurrentTheme = value != false ? Theme.DarkTheme : Theme.LightTheme;
            }
        }

        public string Version
        {
            get
            {
                return ApplicationInfo.GetVersion(assembly);
            }
        }

        public ICommand NavigateTermsCommand
        {
            get
            {
                // The command is created on the first read and the same instance is returned on
                // every later read.
                return navigateTermsCommand ?? (navigateTermsCommand = new DelegateCommand(NavigateTerms));
            }
        }

        public ICommand NavigatePrivacyCommand
        {
            get
            {
                return navigatePrivacyCommand ?? (navigatePrivacyCommand = new DelegateCommand(NavigatePrivacy));
            }
        }

        private void NavigateTerms()
        {
            // The analytics event is sent before navigation, so it is recorded even if navigation
            // then fails.
            analyticsSender.TrackEvent("Setting", "Click Button", "Terms of Service");
            regionManager.Navigate(typeof(TermsControl));
        }

        private void NavigatePrivacy()
        {
            analyticsSender.TrackEvent("Setting", "Click Button", "Privacy Policy");
            regionManager.Navigate(typeof(PrivacyControl));
        }
    }
}
