using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.Parameter
{
    /// <summary>
    /// Username is optional; only the access token is checked.
    /// </summary>
    public sealed class GetRemaningTrafficParam : BaseRequestParam
    {
        public GetRemaningTrafficParam(string accessToken, string username = null)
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
