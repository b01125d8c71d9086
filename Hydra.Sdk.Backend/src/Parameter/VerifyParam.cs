/*
 * Holds a username and password for a verify request. The constructor runs the integrity check on
 * both, so a failing value throws RequestParametersException naming that property before the
 * object is returned.
 */
using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.Parameter
{
    public sealed class VerifyParam : BaseRequestParam
    {
        public VerifyParam(string username, string password)
        {
            Username = username;
            Password = password;
            ThrowIfNotIntegral();
        }

        public string Username { get; }
        public string Password { get; }

        public override void ThrowIfNotIntegral()
        {
            Username.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Username)));
            Password.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Password)));
        }
    }
}
