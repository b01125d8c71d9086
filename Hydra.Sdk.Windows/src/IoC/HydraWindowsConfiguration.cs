using System.Collections.Generic;
using Hydra.Sdk.Windows.Network.Rules;
using Hydra.Sdk.Windows.Reporting;

namespace Hydra.Sdk.Windows.IoC
{
    /// <summary>
    /// Windows SDK configuration: the service to run, bypass domains and connection rules.
    /// </summary>
    public class HydraWindowsConfiguration
    {
        /// <summary>
        /// Create configuration for the service installed under the given name.
        /// </summary>
        public HydraWindowsConfiguration(string serviceName)
        {
            ServiceName = serviceName;
        }

        /// <summary>
        /// Name of the installed VPN service.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// If true, the SDK raises OnWakeUp when the system resumes.
        /// </summary>
        public bool ReconnectOnWakeUp { get; set; }

        /// <summary>
        /// Bypass domains from the server.
        /// </summary>
        public List<string> BypassDomains { get; } = new List<string>();

        /// <summary>
        /// Bypass domains added by the application.
        /// </summary>
        public List<string> ClientBypassDomains { get; } = new List<string>();

        /// <summary>
        /// Reporting is off unless settings that enable it are given.
        /// </summary>
        public ReportSettings ReportSettings { get; set; } = new ReportSettings(false, 0, 0);

        /// <summary>
        /// Client-level connection rules by priority; they are checked before the carrier's rules.
        /// </summary>
        public IDictionary<int, IConnectionRule> ConnectionRules { get; set; } = new Dictionary<int, IConnectionRule>();

        public void AddBypassDomains(IEnumerable<string> domains)
        {
            BypassDomains.AddRange(domains);
        }

        public void ClearBypassDomains()
        {
            BypassDomains.Clear();
        }

        public void AddClientBypassDomains(IEnumerable<string> domains)
        {
            ClientBypassDomains.AddRange(domains);
        }

        public void ClearClientBypassDomains()
        {
            ClientBypassDomains.Clear();
        }
    }
}
