using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace BrabeTia.Logic.Helper
{
    /// <summary>
    /// Reads a signed-in Firebase user: the user's id from the sign-in service (appSettings
    /// "FirebaseAuthAddress") and the user's projects, i.e. backend carrier ids, from the application's
    /// storage bucket (appSettings "FirebaseStorageAddress").
    /// </summary>
    public static class FirebaseHelper
    {
        public const string AuthAddressKey = "FirebaseAuthAddress";
        public const string StorageAddressKey = "FirebaseStorageAddress";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The local id of the user the ID token was issued to; null when the service refuses the token.
        /// </summary>
        public static async Task<string> GetUserLocalId(string idToken, string apiKey)
        {
            var address = new Uri(new Uri(ConfigurationManager.AppSettings[AuthAddressKey]), "lookup?key=" + Uri.EscapeDataString(apiKey));
            var body = new JObject { ["idToken"] = idToken };

            using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (var response = await Client.PostAsync(address, content).ConfigureAwait(false))
            {
                var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Warn("Firebase user lookup refused: " + responseData);
                    return null;
                }

                return (string)JObject.Parse(responseData)["localId"];
            }
        }

        /// <summary>
        /// The projects kept for the user in the storage bucket, read with the user's ID token.
        /// </summary>
        public static async Task<IEnumerable<string>> GetProjects(string idToken, string localId, string storageBucket)
        {
            var path = $"storage/{Uri.EscapeDataString(storageBucket)}/users/{Uri.EscapeDataString(localId)}/projects";
            var address = new Uri(new Uri(ConfigurationManager.AppSettings[StorageAddressKey]), path);

            using (var request = new HttpRequestMessage(HttpMethod.Get, address))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JObject.Parse(responseData)["projects"].ToObject<List<string>>();
                }
            }
        }
    }
}
