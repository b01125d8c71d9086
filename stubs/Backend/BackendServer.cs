// Stands for the VPN backend server: the HTTP API under user/... that the SDK's backend client
// (Backend.UserApi) calls. It listens on 127.0.0.1 only and computes every answer from its data
// file and from the state of this run: the devices signed in, their tokens and the VPN
// credentials handed out.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;

namespace BackendStandIn
{
    /// <summary>
    /// Refusals of a token are a plain result code ("NOT_AUTHORIZED"); requests the server cannot
    /// take (missing or unknown parameters) also carry an "error" text. Unknown paths get a plain
    /// text 404.
    /// </summary>
    public class BackendServer : LoopbackHttpServer
    {
        private static readonly TimeSpan CredentialsLifetime = TimeSpan.FromHours(1);

        private readonly BackendData data;
        private readonly object syncObject = new object();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Subscriber> subscribers = new Dictionary<string, Subscriber>();
        private readonly Dictionary<string, IssuedCredentials> credentials = new Dictionary<string, IssuedCredentials>();
        private long lastSubscriberId;

        public BackendServer(string dataFile)
        {
            data = BackendData.Load(dataFile);
        }

        /// <summary>
        /// Serves backend-data.json from beside this assembly.
        /// </summary>
        public BackendServer() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend-data.json"))
        {
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            JObject reply;
            try
            {
                // Values of a form body count as the query's own.
                NameValueCollection query = new NameValueCollection(request.QueryString);
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                        query.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }

                reply = Answer(request.HttpMethod + " " + request.Url.AbsolutePath, query,
                    request.RemoteEndPoint.Address.ToString());
            }
            catch (Exception e)
            {
                reply = Error("INTERNAL_SERVER_ERROR", e.Message);
            }

            byte[] body;
            if (reply == null)
            {
                context.Response.StatusCode = 404;
                context.Response.ContentType = "text/plain";
                body = Encoding.UTF8.GetBytes("Not found");
            }
            else
            {
                context.Response.ContentType = "application/json";
                body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            }

            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Null for a path the backend does not serve.
        /// </summary>
        private JObject Answer(string route, NameValueCollection query, string clientAddress)
        {
            switch (route)
            {
                case "POST /user/login": return Login(query);
                case "GET /user/logout": return Logout(query);
                case "POST /user/verify": return Verify(query);
                case "GET /user/credentials": return Credentials(query, clientAddress, false);
                case "GET /user/provide": return Credentials(query, clientAddress, true);
                case "GET /user/countries": return Countries(query);
                case "GET /user/locations": return Locations(query);
                case "GET /user/counters": return Counters(query);
                case "GET /user/isVpn": return IsVpn(clientAddress);
                case "GET /user/config": return Config();
                case "GET /user/remainingTraffic": return RemainingTraffic(query);
                case "GET /user/remoteConfig": return RemoteConfig(query);
                case "POST /user/purchase": return Purchase(query);
                case "GET /user/current": return Current(query);
                case "GET /user/bypassDomains": return BypassDomains(query);
                case "GET /user/networkRules": return NetworkRules(query);
                default: return null;
            }
        }

        /// <summary>
        /// Issues a new token for the device (device_id is Base64 of "carrierId_deviceId"); one
        /// subscriber per device, kept across sign-ins. Only anonymous sign-in goes without an
        /// access token.
        /// </summary>
        private JObject Login(NameValueCollection query)
        {
            string carrierId = query["carrier_id"];
            string deviceId = query["device_id"];
            string authMethod = query["auth_method"];
            if (string.IsNullOrEmpty(carrierId) || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(authMethod))
                return Error("INVALID", "carrier_id, device_id and auth_method are required");

            CarrierData carrier = data.FindCarrier(carrierId);
            if (carrier == null)
                return Error("NOT_FOUND", $"Unknown carrier {carrierId}");

            string deviceKey = DecodeDeviceId(deviceId);
            if (deviceKey == null || !deviceKey.StartsWith(carrierId + "_", StringComparison.Ordinal))
                return Error("INVALID", "device_id does not name a device of this carrier");

            if (authMethod != "anonymous" && string.IsNullOrEmpty(query["access_token"]))
                return Error("OAUTH_ERROR", $"Sign-in by {authMethod} needs an access token");

            lock (syncObject)
            {
                if (!subscribers.TryGetValue(deviceKey, out Subscriber subscriber))
                {
                    subscriber = new Subscriber
                    {
                        Id = ++lastSubscriberId,
                        Name = query["device_name"] ?? deviceKey,
                        Carrier = carrier,
                        RegistrationTime = DateTimeOffset.UtcNow
                    };
                    subscribers.Add(deviceKey, subscriber);
                }

                subscriber.ConnectionTime = DateTimeOffset.UtcNow;
                string token = Guid.NewGuid().ToString("N");
                sessions.Add(token, new Session { Carrier = carrier, Subscriber = subscriber });

                JObject reply = Result("OK");
                reply["access_token"] = token;
                reply["subscriber"] = SubscriberJson(subscriber);
                return reply;
            }
        }

        private JObject Logout(NameValueCollection query)
        {
            lock (syncObject)
            {
                string token = query["access_token"] ?? string.Empty;
                return sessions.Remove(token) ? Result("OK") : Result("NOT_AUTHORIZED");
            }
        }

        /// <summary>
        /// Checks VPN credentials handed out by provide or credentials, until they expire.
        /// </summary>
        private JObject Verify(NameValueCollection query)
        {
            lock (syncObject)
            {
                string userName = query["username"] ?? string.Empty;
                bool valid = credentials.TryGetValue(userName, out IssuedCredentials issued)
                    && issued.Password == query["password"]
                    && issued.ExpireTime > DateTimeOffset.UtcNow;
                return Result(valid ? "OK" : "NOT_AUTHORIZED");
            }
        }

        /// <summary>
        /// New VPN credentials for the asked country (or the carrier's first country with
        /// servers). Provide adds the country's servers and the engine config, whose data is left
        /// out when the client already holds its version.
        /// </summary>
        private JObject Credentials(NameValueCollection query, string clientAddress, bool provide)
        {
            Session session = Authorize(query);
            if (session == null)
                return Result("NOT_AUTHORIZED");

            string type = query["type"];
            if (string.IsNullOrEmpty(type))
                return Error("INVALID", "type is required");

            string countryCode = query["country"];
            CountryData country = countryCode == null
                ? session.Carrier.Countries.FirstOrDefault(c => c.Servers.Any())
                : session.Carrier.Countries.FirstOrDefault(c => c.Country == countryCode);
            if (country == null && countryCode != null)
                return Error("NOT_FOUND", $"Unknown country {countryCode}");
            if (country == null || !country.Servers.Any())
                return Result("SERVER_UNAVAILABLE");

            bool withCertificate = string.Equals(query["cert"], "true", StringComparison.OrdinalIgnoreCase);
            var issued = new IssuedCredentials
            {
                UserName = $"{session.Carrier.Id}-{session.Subscriber.Id}",
                Password = Guid.NewGuid().ToString("N"),
                CreateTime = DateTimeOffset.UtcNow
            };
            issued.ExpireTime = issued.CreateTime + CredentialsLifetime;
            lock (syncObject)
            {
                credentials[issued.UserName] = issued;
            }

            ServerData first = country.Servers[0];
            JObject reply = Result("OK");
            reply["ip"] = first.Address;
            reply["port"] = first.Port;
            reply["protocol"] = type;
            reply["username"] = issued.UserName;
            reply["password"] = issued.Password;
            reply["name"] = first.Name;
            reply["country"] = country.Country;
            reply["cert"] = withCertificate;
            reply["hydra_cert"] = withCertificate ? session.Carrier.Certificate : null;
            if (!provide)
                return reply;

            reply["client_ip"] = clientAddress;
            reply["servers"] = new JArray(country.Servers.Select(server => new JObject
            {
                ["name"] = server.Name,
                ["address"] = server.Address,
                ["port"] = server.Port,
                ["country"] = country.Country
            }));
            reply["create_time"] = issued.CreateTime.ToUnixTimeMilliseconds().ToString();
            reply["expire_time"] = issued.ExpireTime.ToUnixTimeMilliseconds().ToString();
            var config = new JObject { ["version"] = session.Carrier.ProviderConfig.Version };
            if (query["config_version"] != session.Carrier.ProviderConfig.Version)
                config["data"] = session.Carrier.ProviderConfig.Data;
            reply["config"] = config;
            return reply;
        }

        private JObject Countries(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            reply["countries"] = new JArray(session.Carrier.Countries.Select(country => new JObject
            {
                ["country"] = country.Country,
                ["servers"] = country.Servers.Count
            }));
            return reply;
        }

        private JObject Locations(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            reply["locations"] = new JArray(session.Carrier.Locations);
            return reply;
        }

        /// <summary>
        /// No traffic passes through this stand-in, so both counters stay 0.
        /// </summary>
        private JObject Counters(NameValueCollection query)
        {
            if (Authorize(query) == null)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            reply["rx"] = 0;
            reply["tx"] = 0;
            return reply;
        }

        /// <summary>
        /// Whether the request comes from the address of one of the VPN servers.
        /// </summary>
        private JObject IsVpn(string clientAddress)
        {
            JObject reply = Result("OK");
            reply["vpn"] = data.Carriers.SelectMany(carrier => carrier.Countries)
                .SelectMany(country => country.Servers)
                .Any(server => server.Address == clientAddress);
            return reply;
        }

        private JObject Config()
        {
            JObject reply = Result("OK");
            foreach (var setting in data.Config)
            {
                reply[setting.Key] = setting.Value;
            }

            return reply;
        }

        /// <summary>
        /// No traffic passes through this stand-in, so nothing of the plan's limit is used.
        /// </summary>
        private JObject RemainingTraffic(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null)
                return Result("NOT_AUTHORIZED");

            long limit = session.Carrier.Bundle.TrafficLimit;
            if (limit == 0)
                return Result("UNLIMITED");

            JObject reply = Result("OK");
            reply["traffic_start"] = session.Subscriber.RegistrationTime.ToUnixTimeMilliseconds();
            reply["traffic_limit"] = limit;
            reply["traffic_used"] = 0;
            reply["traffic_remaining"] = limit;
            return reply;
        }

        /// <summary>
        /// The carrier's config sections with its support addresses and the hashes of its bypass
        /// list ("bpl", only when it has one) and network rules ("cnl").
        /// </summary>
        private JObject RemoteConfig(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null || query["carrier_id"] != session.Carrier.Id)
                return Result("NOT_AUTHORIZED");

            var reply = (JObject)session.Carrier.RemoteConfig.DeepClone();
            reply["result"] = "OK";
            reply["application"] = new JObject { ["support"] = new JArray(session.Carrier.Support) };
            reply["files"] = new JObject { ["cnl"] = Hash(session.Carrier.NetworkRules) };
            if (session.Carrier.BypassDomains.Any())
                reply["files"]["bpl"] = Hash(new JArray(session.Carrier.BypassDomains));
            return reply;
        }

        /// <summary>
        /// No store can confirm a purchase here: every purchase stays unpaid.
        /// </summary>
        private JObject Purchase(NameValueCollection query)
        {
            return Authorize(query) == null ? Result("NOT_AUTHORIZED") : Result("INVALID");
        }

        private JObject Current(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            lock (syncObject)
            {
                reply["subscriber"] = SubscriberJson(session.Subscriber);
            }

            return reply;
        }

        private JObject BypassDomains(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null || query["carrier_id"] != session.Carrier.Id)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            reply["domains"] = new JArray(session.Carrier.BypassDomains);
            return reply;
        }

        private JObject NetworkRules(NameValueCollection query)
        {
            Session session = Authorize(query);
            if (session == null || query["carrier_id"] != session.Carrier.Id)
                return Result("NOT_AUTHORIZED");

            JObject reply = Result("OK");
            reply["rules"] = session.Carrier.NetworkRules.DeepClone();
            return reply;
        }

        private Session Authorize(NameValueCollection query)
        {
            lock (syncObject)
            {
                return sessions.TryGetValue(query["access_token"] ?? string.Empty, out Session session) ? session : null;
            }
        }

        /// <summary>
        /// One subscriber per device, so each has one activated device.
        /// </summary>
        private JObject SubscriberJson(Subscriber subscriber)
        {
            BundleData bundle = subscriber.Carrier.Bundle;
            return new JObject
            {
                ["id"] = subscriber.Id,
                ["name"] = subscriber.Name,
                ["bundle"] = new JObject
                {
                    ["id"] = bundle.Id,
                    ["name"] = bundle.Name,
                    ["devices_limit"] = bundle.DevicesLimit,
                    ["sessions_limit"] = bundle.SessionsLimit
                },
                ["activated_devices"] = 1,
                ["active_sessions"] = sessions.Values.Count(session => session.Subscriber == subscriber),
                ["carrier_id"] = subscriber.Carrier.Id,
                ["condition"] = 0,
                ["registration_time"] = subscriber.RegistrationTime.ToUnixTimeMilliseconds(),
                ["connection_time"] = subscriber.ConnectionTime.ToUnixTimeMilliseconds(),
                ["extra"] = new JObject(),
                ["social"] = new JObject { ["email"] = null },
                ["extref"] = string.Empty
            };
        }

        private static string DecodeDeviceId(string deviceId)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(deviceId));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string Hash(JToken list)
        {
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(list.ToString(Formatting.None)));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static JObject Result(string result)
        {
            return new JObject { ["result"] = result };
        }

        private static JObject Error(string result, string error)
        {
            return new JObject { ["result"] = result, ["error"] = error };
        }

        private class Session
        {
            public CarrierData Carrier { get; set; }
            public Subscriber Subscriber { get; set; }
        }

        private class Subscriber
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public CarrierData Carrier { get; set; }
            public DateTimeOffset RegistrationTime { get; set; }
            public DateTimeOffset ConnectionTime { get; set; }
        }

        private class IssuedCredentials
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public DateTimeOffset CreateTime { get; set; }
            public DateTimeOffset ExpireTime { get; set; }
        }
    }
}
