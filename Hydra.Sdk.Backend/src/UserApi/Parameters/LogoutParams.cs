/*
 * Holds the access token for a logout request. The constructor runs the integrity check, so a
 * failing token throws before the object exists.
 */
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class LogoutParams : BaseRequestParam
    {
        public LogoutParams(string accessToken)
        {
            AccessToken = accessToken;
            ThrowIfNotIntegral();
        }

        public string AccessToken { get; }

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
        }
    }
}
