// Stands in for Firebase.Auth.FirebaseAuthProvider of the Firebase.Auth package (not served): signs in
// at the sign-in service whose address is the host application's appSettings key
// "FirebaseAuthAddress" (e.g. the stand-in's http://127.0.0.1:<port>/).
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Auth
{
    public class FirebaseAuthProvider : IDisposable
    {
        public const string AddressKey = "FirebaseAuthAddress";

        private readonly FirebaseConfig authConfig;
        private readonly HttpClient client;

        public FirebaseAuthProvider(FirebaseConfig authConfig)
        {
            this.authConfig = authConfig;
            client = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings[AddressKey]) };
        }

        /// <summary>
        /// Throws <see cref="FirebaseAuthException"/> when the service refuses the e-mail or password.
        /// </summary>
        public async Task<FirebaseAuthLink> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            var body = new JObject { ["email"] = email, ["password"] = password };
            using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync("signIn?key=" + Uri.EscapeDataString(authConfig.ApiKey), content).ConfigureAwait(false))
            {
                string responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new FirebaseAuthException(responseData);

                JObject reply = JObject.Parse(responseData);
                return new FirebaseAuthLink
                {
                    FirebaseToken = (string)reply["idToken"],
                    RefreshToken = (string)reply["refreshToken"],
                    ExpiresIn = (int)reply["expiresIn"]
                };
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
