/*
 * Signs a user in to Firebase with an email and password and turns the outcome into a
 * FirebaseResponse. On success the response carries the Firebase access token and refresh token.
 * If the auth library throws FirebaseAuthException, the error code in its JSON body is turned into
 * a message by an IErrorProvider. The three-argument overload uses DefaultErrorProvider for this.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Firebase.Auth;
using Newtonsoft.Json.Linq;

namespace BrabeTia.FirebaseAuthentication
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// One logger is shared by all instances and is set once in the static constructor.
        /// </summary>
        private static readonly ILogger Logger;

        static AuthenticationService()
        {
            Logger = LogManager.GetCurrentClassLogger();
        }

        public async Task<FirebaseResponse> LogOn(string email, string password, string applicationKey)
        {
            return await LogOn(email, password, applicationKey, new DefaultErrorProvider());
        }

        public async Task<FirebaseResponse> LogOn(string email, string password, string applicationKey,
            IErrorProvider errorProvider)
        {
            try
            {
                // Each call builds a new provider from the given application key, and the using
                // block disposes of it before the method returns.
                using (var authProvider = new FirebaseAuthProvider(new FirebaseConfig(applicationKey)))
                {
                    Logger.Trace("Begin firebase auth with email: " + email);

                    var firebaseAuthLink = await authProvider
                        .SignInWithEmailAndPasswordAsync(email, password);
                    Logger.Trace("Firebase auth succeeded, token expires in: " + firebaseAuthLink.ExpiresIn);

                    return new FirebaseResponse
                    {
                        IsSuccess = true,
                        AccessToken = firebaseAuthLink.FirebaseToken,
                        RefreshToken = firebaseAuthLink.RefreshToken
                    };
                }
            }
            catch (FirebaseAuthException ex)
            {
                // Only FirebaseAuthException is caught, so any other exception reaches the caller.
                Logger.Error(ex);
                return ParseResponse(ex.ResponseData, errorProvider);
            }
        }

        private static FirebaseResponse ParseResponse(string data, IErrorProvider errorProvider)
        {
            var jObject = JObject.Parse(data);
            // The body is expected to be a JSON object holding error.message. For example,
            // {"error":{"message":"INVALID_PASSWORD"}} yields "INVALID_PASSWORD", which the
            // provider then maps to a message.
            var message = (string) jObject["error"]["message"];
            var errorMessage = errorProvider.GetError(message);

            return new FirebaseResponse
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
