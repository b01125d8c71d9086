/*
 * Wraps an authentication method name string, with shared instances for known providers. Each
 * preset stores its name lowercased, so GitHub holds "github". A name passed to the constructor is
 * kept exactly as given.
 */
using System;

namespace Hydra.Sdk.Backend.Misc
{
   public class AuthenticationMethod
    {
        public AuthenticationMethod(string methodName) {
            Method = methodName;
        }

        /// <summary>
        /// Virtual, so a subclass may supply the name differently. LoginParams rejects a method
        /// whose name is null, empty or whitespace.
        /// </summary>
        public virtual string Method { get; }

        public static readonly AuthenticationMethod OAuth = new AuthenticationMethod("OAuth".ToLowerInvariant());
        public static readonly AuthenticationMethod Live = new AuthenticationMethod("Live".ToLowerInvariant());
        public static readonly AuthenticationMethod Google = new AuthenticationMethod("Google".ToLowerInvariant());
        public static readonly AuthenticationMethod Twitter = new AuthenticationMethod("Twitter".ToLowerInvariant());
        public static readonly AuthenticationMethod Facebook = new AuthenticationMethod("Facebook".ToLowerInvariant());
        public static readonly AuthenticationMethod Anonymous = new AuthenticationMethod("Anonymous".ToLowerInvariant());
        public static readonly AuthenticationMethod Firebase = new AuthenticationMethod("Firebase".ToLowerInvariant());
        public static readonly AuthenticationMethod GitHub = new AuthenticationMethod("GitHub".ToLowerInvariant());
    }
}
