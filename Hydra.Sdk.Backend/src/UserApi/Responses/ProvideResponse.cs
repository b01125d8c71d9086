using System.Collections.Generic;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Provide;
using Hydra.Sdk.Backend.Misc;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Holds provide credentials; the property stays null on failure.
    /// </summary>
    public class ProvideResponse : BaseResponse
    {
        public VpnProvideCredentials VpnProvideCredentials { get; set; }

        public string UserName => VpnProvideCredentials?.UserName;

        public string Password => VpnProvideCredentials?.Password;

        /// <summary>
        /// Country of the provided servers.
        /// </summary>
        public string UserCountry => VpnProvideCredentials?.Country;

        public string Certificate => VpnProvideCredentials?.HydraCert;

        public List<VpnServerItem> ProvidedServers => VpnProvideCredentials?.Servers;

        /// <summary>
        /// Protocol the credentials are for; null when the reply names none.
        /// </summary>
        public ProtocolType ProtocolType => string.IsNullOrEmpty(VpnProvideCredentials?.Protocol)
            ? null
            : new ProtocolType(VpnProvideCredentials.Protocol);

        /// <summary>
        /// Engine config patch and its version; the SDK puts its cached copy back when the
        /// version is unchanged.
        /// </summary>
        public Config Config
        {
            get => VpnProvideCredentials?.Config;
            set => VpnProvideCredentials.Config = value;
        }
    }
}
