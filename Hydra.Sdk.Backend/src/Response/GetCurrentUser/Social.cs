/*
 * Holds the email from a subscriber's social JSON object; a missing key throws.
 */
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Response.GetCurrentUser
{
    public class Social
    {
        internal Social(JObject data)
        {
            Email = data["email"].ToObject<string>();
        }

        public string Email { get; }
    }
}
