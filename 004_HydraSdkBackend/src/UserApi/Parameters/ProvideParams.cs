using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.Parameter
{
    /// <summary>
    /// Only the token is required; a null country code is allowed.
    /// </summary>
    public sealed class GetCredentialsParam : BaseRequestParam
    {
        public GetCredentialsParam(string accessToken, string countryCode = null, bool withCertificate = false)
        {
            AccessToken = accessToken;
            CountryCode = countryCode;
            WithCertificate = withCertificate;
            ThrowIfNotIntegral();
        }

        public string AccessToken { get; }
        public string CountryCode { get; }
        internal bool WithCertificate { get; set; }

        /// <summary>
        /// Always TCP; there is no way to request UDP here.
        /// </summary>
        internal VpnType VpnType => VpnType.HydraTcp;

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
        }
    }
}
