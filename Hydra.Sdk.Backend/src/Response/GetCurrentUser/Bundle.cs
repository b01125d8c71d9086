/*
 * Reads a bundle's id, name, device limit and session limit from a JSON object. A missing key
 * leaves its indexer null, so the ToObject call on it throws.
 */
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Response.GetCurrentUser
{
    public class Bundle
    {
        internal Bundle(JObject data)
        {
            Id = data["id"].ToObject<long>();
            Name = data["name"].ToObject<string>();
            DevicesLimit = data["devices_limit"].ToObject<int>();
            SessionsLimit = data["sessions_limit"].ToObject<int>();
        }

        public long Id { get; }
        public string Name { get; }
        public int DevicesLimit { get; }
        public int SessionsLimit { get; }
    }
}
