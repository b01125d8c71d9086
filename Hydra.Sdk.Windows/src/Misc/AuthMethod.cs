using Hydra.Sdk.Backend.Misc;

namespace Hydra.Sdk.Windows.Misc
{
    /// <summary>
    /// How the SDK signs in: the backend's authentication method and its token (none for
    /// anonymous sign-in).
    /// </summary>
    public class AuthMethod
    {
        private AuthMethod(AuthenticationMethod method, string token)
        {
            Method = method;
            Token = token;
        }

        public AuthenticationMethod Method { get; }
        public string Token { get; }

        public static AuthMethod Anonymous()
        {
            return new AuthMethod(AuthenticationMethod.Anonymous, null);
        }

        /// <summary>
        /// Sign-in with a Firebase ID token.
        /// </summary>
        public static AuthMethod Firebase(string token)
        {
            return new AuthMethod(AuthenticationMethod.Firebase, token);
        }
    }
}
