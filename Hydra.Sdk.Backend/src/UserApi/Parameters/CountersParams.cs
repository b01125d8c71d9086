/*
 * Holds the access token and username for a counters request. The constructor runs the integrity
 * check on both, throwing RequestParametersException that names the failing property.
 */
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class CountersParams : BaseRequestParam
    {
        public CountersParams(string accessToken, string username)
        {
            AccessToken = accessToken;
            Username = username;
            ThrowIfNotIntegral();
        }

        public string AccessToken { get;}
        public string Username { get;}

        public override void ThrowIfNotIntegral()
        {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
            Username.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Username)));
        }
    }
}
