/*
 * Builds a subscriber from a JSON object, reading scalar fields and building Bundle, Extra and
 * Social from nested objects. Every key except locale and extra must be present, since a missing
 * one leaves the indexer null and ToObject throws. A non-object value under bundle, extra or
 * social throws on the JObject cast.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Response.GetCurrentUser
{
    public class Subscriber
    {
        internal Subscriber(JObject data)
        {
            Id = data["id"].ToObject<long>();
            Name = data["name"].ToObject<string>();
            Bundle = new Bundle((JObject)data["bundle"]);
            ActivatedDevices = data["activated_devices"].ToObject<int>();
            ActiveSessions = data["active_sessions"].ToObject<int>();
            // Locale is optional: the null-conditional call leaves it null when the key is absent.
            Locale = data["locale"]?.ToObject<string>();
            CarrierId = data["carrier_id"].ToObject<string>();
            Condition = data["condition"].ToObject<int>();
            var registrationTime = data["registration_time"].ToObject<long>();
            var connectionTime = data["connection_time"].ToObject<long>();
            RegistrationTime = FromUnixTimestamp(registrationTime);
            ConnectionTime = FromUnixTimestamp(connectionTime);
            Extra = new Extra((JObject)data["extra"]);
            Social = new Social((JObject)data["social"]);
            ExtRef = data["extref"].ToObject<string>();
        }

        public long Id { get; }
        public string Name { get; }
        public Bundle Bundle { get; }
        public int ActivatedDevices { get; }
        public int ActiveSessions { get; }
        public string Locale { get; }
        public string CarrierId { get; }
        public int Condition { get; }
        public DateTime RegistrationTime { get; }
        public DateTime ConnectionTime { get; }
        public Extra Extra { get; }
        public Social Social { get; }
        public string ExtRef { get; }

        /// <summary>
        /// Treats timestamps as milliseconds since the Unix epoch in UTC. For example, 86400000
        /// gives one day after the epoch.
        /// </summary>
        private static DateTime FromUnixTimestamp(long timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestamp);
        }
    }
}
