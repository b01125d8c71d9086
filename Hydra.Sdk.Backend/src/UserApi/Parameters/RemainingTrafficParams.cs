/*
 * Holds the access token and optional username for a remaining-traffic request. Only the token is
 * checked, so Username may be null.
 */
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class RemainingTrafficParams : BaseRequestParam
    {
        public RemainingTrafficParams(string accessToken, string username = null)
        {
            AccessToken = accessToken;
            Username = username;
            ThrowIfNotIntegral();
        }

        public string AccessToken { get; }
        public string Username { get; }

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
        }
    }
}
