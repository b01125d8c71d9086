using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.Parameter
{
    /// <summary>
    /// Logout needs only a non-empty access token; the constructor throws otherwise.
    /// </summary>
    public sealed class LogoutRequestParam : BaseRequestParam
    {
        public LogoutRequestParam(string accessToken)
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
