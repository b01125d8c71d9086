using System.Collections;
using System.Collections.Generic;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Windows.Config
{
    /// <summary>
    /// Configuration parameters for starting Hydra
    /// </summary>
    public class HydraConfigParams
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HydraConfigParams()
        {
            // The exit event name is taken from the IoC container at construction, so HydraIoc
            // must already have an IExitEventNameProvider registered before any instance is
            // created, or Resolve fails here.
            var exitEventNameProvider = HydraIoc.Container.Resolve<IExitEventNameProvider>();
            // Copied once, so later changes to the provider's name are not seen by this instance.
            ExitEventName = exitEventNameProvider.ExitEventName;
        }
        /// <summary>
        /// All collections and strings below start as null; nothing here supplies empty defaults.
        /// </summary>
        public string UserHash { get; set; }
        public string ConfigPatch { get; set; }
        public string ProvideConfigPatch { get; set; }
        public string FireshieldPatch { get; set; }
        public IEnumerable<string> BypassDomains { get; set; }
        public IEnumerable<string> BypassApplications { get; set; }
        public string ExecutablesFolder { get; set; }
        public IEnumerable<string> Servers { get; set; }
        /// <summary>
        /// Phisically country, its helps to find nearest server.
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// Additional certificate for SSL checking
        /// </summary>
        public string Certificate { get; set; }

        /// <summary>
        /// Allow sdk to create logs.
        /// </summary>
        public bool EnableHydraLogs { get; set; }
        /// <summary>
        /// Enable JS4 killswitch feature
        /// </summary>
        public bool EnableKillSwitch { get; set; }
        /// <summary>
        /// Event name for HydraService event
        /// </summary>
        internal string ExitEventName { get; set; }
    }
}
