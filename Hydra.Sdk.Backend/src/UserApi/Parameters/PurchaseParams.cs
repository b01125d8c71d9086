/*
 * Holds the access token, purchase type and optional token for a purchase request. The
 * constructor's integrity check covers the access token and the type, so Token may stay null.
 */
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class PurchaseParams : BaseRequestParam
    {
        public PurchaseParams(string accessToken, string type, string token = null)
        {
            AccessToken = accessToken;
            Type = type;
            Token = token;
            ThrowIfNotIntegral();
        }

        public string AccessToken { get; }
        public string Type { get; }
        public string Token { get; }

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
            Type.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Type)));
        }
    }
}
