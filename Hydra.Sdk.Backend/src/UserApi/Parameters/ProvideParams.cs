using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// Only the token is required; a null country code is allowed.
    /// </summary>
    public sealed class ProvideParams : BaseRequestParam
    {
        public ProvideParams(string accessToken, string countryCode = null, bool withCertificate = false)
        {
            AccessToken = accessToken;
            CountryCode = countryCode;
            WithCertificate = withCertificate;
            ThrowIfNotIntegral();
        }

        /// <summary>
        /// Provide for the node's country (its server representation), naming the protocol and
        /// the versions of the SDK, the application and the cached engine config.
        /// </summary>
        public ProvideParams(VpnNode node, string accessToken, bool withCertificate, ProtocolType type,
            string sdkVersion, string appVersion, string configVersion = null)
            : this(accessToken, node.ServerRepresentation, withCertificate)
        {
            VpnType = type;
            SdkVersion = sdkVersion;
            AppVersion = appVersion;
            ConfigVersion = configVersion;
        }

        public string AccessToken { get; }
        public string CountryCode { get; }
        internal bool WithCertificate { get; set; }

        /// <summary>
        /// TCP unless the node constructor names another type.
        /// </summary>
        internal ProtocolType VpnType { get; } = ProtocolType.HydraTcp;

        internal string SdkVersion { get; }
        internal string AppVersion { get; }

        /// <summary>
        /// Version of the engine config the SDK already holds; the reply then leaves its data out.
        /// </summary>
        internal string ConfigVersion { get; }

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
        }
    }
}
