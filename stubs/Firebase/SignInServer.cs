// Stands for the Firebase sign-in service and the storage of the project lists: the HTTP API that
// the Firebase.Auth stand-in (sign-in) and BrabeTia.Logic's FirebaseHelper (user lookup, project list)
// call. It listens on 127.0.0.1 only and computes every answer from its data file and from the ID
// tokens issued in this run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;

namespace FirebaseStandIn
{
    /// <summary>
    /// POST signIn?key=API_KEY {"email","password"} gives {"idToken","refreshToken","expiresIn","localId"};
    /// POST lookup?key=API_KEY {"idToken"} gives {"localId","email"};
    /// GET storage/BUCKET/users/LOCAL_ID/projects with "Authorization: Bearer ID_TOKEN" gives {"projects":[...]}.
    /// Refusals carry {"error":{"message":"CODE"}} with a 4xx status; unknown paths get a plain text 404.
    /// </summary>
    public class SignInServer : LoopbackHttpServer
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        private readonly SignInData data;
        private readonly object syncObject = new object();
        private readonly Dictionary<string, IssuedToken> tokens = new Dictionary<string, IssuedToken>();

        public SignInServer(string dataFile)
        {
            data = SignInData.Load(dataFile);
        }

        /// <summary>
        /// Serves sign-in-data.json from beside this assembly.
        /// </summary>
        public SignInServer() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sign-in-data.json"))
        {
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Reply reply;
            try
            {
                reply = Answer(request);
            }
            catch (JsonException e)
            {
                reply = Error(400, "INVALID_JSON", e.Message);
            }
            catch (Exception e)
            {
                reply = Error(500, "INTERNAL", e.Message);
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
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                body = Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
            }

            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Null for a path the service does not serve.
        /// </summary>
        private Reply Answer(HttpListenerRequest request)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = request.HttpMethod + " " + path[0];
            switch (route)
            {
                case "POST signIn" when path.Length == 1:
                    return SignIn(request.QueryString["key"], ReadBody(request));
                case "POST lookup" when path.Length == 1:
                    return Lookup(request.QueryString["key"], ReadBody(request));
                case "GET storage" when path.Length == 5 && path[2] == "users" && path[4] == "projects":
                    return Projects(path[1], path[3], request.Headers["Authorization"]);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Issues a new ID token for the account of this application whose e-mail and password match.
        /// </summary>
        private Reply SignIn(string apiKey, JObject body)
        {
            ApplicationData application = data.FindApplication(apiKey);
            if (application == null)
                return Error(400, "INVALID_API_KEY");

            string email = (string)body["email"];
            string password = (string)body["password"];
            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
                return Error(400, "INVALID_EMAIL");

            if (string.IsNullOrEmpty(password))
                return Error(400, "MISSING_PASSWORD");

            AccountData account = application.FindAccount(email);
            if (account == null)
                return Error(400, "EMAIL_NOT_FOUND");

            if (account.Password != password)
                return Error(400, "INVALID_PASSWORD");

            string idToken = Guid.NewGuid().ToString("N");
            lock (syncObject)
            {
                tokens.Add(idToken, new IssuedToken
                {
                    Application = application,
                    Account = account,
                    ExpireTime = DateTimeOffset.UtcNow + TokenLifetime
                });
            }

            return Ok(new JObject
            {
                ["idToken"] = idToken,
                ["refreshToken"] = Guid.NewGuid().ToString("N"),
                ["expiresIn"] = (int)TokenLifetime.TotalSeconds,
                ["localId"] = account.LocalId
            });
        }

        /// <summary>
        /// The user an ID token of this application was issued to.
        /// </summary>
        private Reply Lookup(string apiKey, JObject body)
        {
            ApplicationData application = data.FindApplication(apiKey);
            if (application == null)
                return Error(400, "INVALID_API_KEY");

            IssuedToken token = FindToken((string)body["idToken"]);
            if (token == null || token.Application != application)
                return Error(400, "INVALID_ID_TOKEN");

            return Ok(new JObject
            {
                ["localId"] = token.Account.LocalId,
                ["email"] = token.Account.Email
            });
        }

        /// <summary>
        /// The project list kept in the bucket for a user, readable only with that user's ID token.
        /// </summary>
        private Reply Projects(string storageBucket, string localId, string authorization)
        {
            ApplicationData application = data.FindBucket(storageBucket);
            if (application == null)
                return Error(404, "BUCKET_NOT_FOUND");

            const string bearer = "Bearer ";
            IssuedToken token = authorization != null && authorization.StartsWith(bearer, StringComparison.Ordinal)
                ? FindToken(authorization.Substring(bearer.Length))
                : null;
            if (token == null)
                return Error(401, "UNAUTHENTICATED");

            if (token.Application != application || token.Account.LocalId != localId)
                return Error(403, "PERMISSION_DENIED");

            return Ok(new JObject { ["projects"] = new JArray(token.Account.Projects) });
        }

        /// <summary>
        /// Null for a token never issued or expired.
        /// </summary>
        private IssuedToken FindToken(string idToken)
        {
            lock (syncObject)
            {
                return tokens.TryGetValue(idToken ?? string.Empty, out IssuedToken token) && token.ExpireTime > DateTimeOffset.UtcNow
                    ? token
                    : null;
            }
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static Reply Ok(JObject body)
        {
            return new Reply { Status = 200, Body = body };
        }

        /// <summary>
        /// The code is the error's "message"; a detail, if any, goes beside it.
        /// </summary>
        private static Reply Error(int status, string code, string detail = null)
        {
            var error = new JObject { ["message"] = code };
            if (detail != null)
                error["detail"] = detail;

            return new Reply { Status = status, Body = new JObject { ["error"] = error } };
        }

        private class Reply
        {
            public int Status { get; set; }
            public JObject Body { get; set; }
        }

        private class IssuedToken
        {
            public ApplicationData Application { get; set; }
            public AccountData Account { get; set; }
            public DateTimeOffset ExpireTime { get; set; }
        }
    }
}
