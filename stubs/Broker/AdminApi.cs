// Stand-in for the broker's admin HTTP API (the user and ACL calls of the app's BrokerApiService). The paths,
// bodies and replies follow the broker's REST shapes that the app's models in Model/MqttBrokerApi carry:
// users {user_id, password, is_superuser}, ACL {username, rules:[{action, permission, topic}]},
// errors {code, message}. Every answer comes from BrokerStore. The same listener serves the CA's CRL (CrlPath)
// that the server certificate names, without authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Broker
{
    /// <summary>
    /// Answers the broker's admin REST calls over HttpListener on loopback. Each request runs on
    /// its own task and is checked for Basic credentials, except the CRL download. It is then
    /// routed by method and path to BrokerStore and answered as JSON.
    /// </summary>
    public class AdminApi
    {
        public const string BasePath = "/api/v5";
        public const string CrlPath = "/crl/ca.crl";
        const string UsersPath = "/authentication/password_based:built_in_database/users";
        const string RulesPath = "/authorization/sources/built_in_database/rules/users";

        readonly BrokerStore _store;
        readonly string _apiKey;
        readonly string _apiSecret;
        readonly Action<string> _log;
        /// <summary>
        /// The CRL bytes are sent unchanged for every GET of CrlPath and are fixed when the
        /// listener is made.
        /// </summary>
        readonly byte[] _crl;
        readonly HttpListener _listener = new HttpListener();

        public AdminApi(BrokerStore store, int port, string apiKey, string apiSecret, byte[] crl, Action<string> log)
        {
            _crl = crl;
            _store = store;
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _log = log;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            // The accept loop runs on the thread pool, so Start returns once the listener is open.
            Task.Run(Loop);
        }

        public void Stop()
        {
            _listener.Close();
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Any failure to accept, including the one Close causes for the pending
                    // GetContextAsync, ends the loop quietly.
                    return;
                }
                // This task is not awaited, so requests are handled concurrently and BrokerStore
                // can be called from several threads at once.
                _ = Task.Run(() => Handle(context));
            }
        }

        /// <summary>
        /// A reply is a status and an optional body, which Handle serializes to JSON; a null body
        /// sends no content, as for the 204 replies.
        /// </summary>
        class Reply
        {
            public int Status;
            public object Body;
            public Reply(int status, object body = null) { Status = status; Body = body; }
        }

        static Reply Error(int status, string code, string message)
        {
            return new Reply(status, new { code, message });
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            // The CRL is served before the credentials check and before the body is read, because
            // the TLS client fetches it without the API key.
            if (request.HttpMethod == "GET" && request.RawUrl == CrlPath)
            {
                context.Response.ContentType = "application/pkix-crl";
                context.Response.ContentLength64 = _crl.Length;
                context.Response.OutputStream.Write(_crl, 0, _crl.Length);
                context.Response.Close();
                return;
            }
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // Bad credentials give 401 before any routing, so the store is neither read nor
                // changed.
                reply = Authorized(request) ? Route(request.HttpMethod, request.RawUrl, body)
                    : Error(401, "BAD_API_KEY_OR_SECRET", "Check api_key/api_secret");
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidCastException)
            {
                // Malformed JSON and a failed token cast, such as (JObject) on an array, become
                // 400 with the exception's message; other exceptions are not caught here.
                reply = Error(400, "BAD_REQUEST", ex.Message);
            }
            _log?.Invoke("api " + request.HttpMethod + " " + request.RawUrl + " -> " + reply.Status);

            var response = context.Response;
            response.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply.Body));
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        /// <summary>HTTP Basic with the API key as user name and the API secret as password.</summary>
        bool Authorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string pair;
            try
            {
                // Substring(6) drops "Basic ". A header that is not valid Base64 counts as
                // unauthorized, not as a bad request.
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            // The whole decoded pair is compared, so with key "k" and secret "s" only Base64 of
            // "k:s" passes. A colon inside the secret needs no special handling.
            return pair == _apiKey + ":" + _apiSecret;
        }

        Reply Route(string method, string rawUrl, string body)
        {
            var path = rawUrl.Split('?')[0];
            // Each segment is unescaped separately, so ".../users/dev%201?x=1" yields user "dev
            // 1". An escaped slash (%2F) becomes a real one after the join and then fails the
            // one-segment test below.
            var segments = path.Split('/').Select(Uri.UnescapeDataString).ToList();
            path = string.Join("/", segments);

            // StartsWith also matches a longer last segment such as ".../usersX"; its rest lacks a
            // leading slash, so it falls through to 405.
            if (path.StartsWith(BasePath + UsersPath))
            {
                var rest = path.Substring((BasePath + UsersPath).Length);
                if (rest == "" && method == "POST")
                    return CreateUser(body);
                // Exactly one segment must follow the collection path: "/alice" passes, while "/"
                // and "/alice/x" do not.
                if (rest.StartsWith("/") && rest.Length > 1 && rest.IndexOf('/', 1) < 0)
                {
                    var userId = rest.Substring(1);
                    if (method == "GET")
                        return GetUser(userId);
                    if (method == "DELETE")
                        return _store.DeleteUser(userId) ? new Reply(204) : Error(404, "NOT_FOUND", "User not found");
                }
                // A known collection with an unmatched method or shape, such as PUT on a user or
                // GET on the collection, gives 405 rather than 404.
                return Error(405, "METHOD_NOT_ALLOWED", "Method not allowed");
            }
            if (path.StartsWith(BasePath + RulesPath))
            {
                var rest = path.Substring((BasePath + RulesPath).Length);
                if (rest == "" && method == "POST")
                    return CreateRules(body);
                if (rest.StartsWith("/") && rest.Length > 1 && rest.IndexOf('/', 1) < 0)
                {
                    var username = rest.Substring(1);
                    if (method == "GET")
                    {
                        var rules = _store.GetRules(username);
                        // Only a null from GetRules means not found, so an empty rule list still
                        // gives 200.
                        return rules == null ? Error(404, "NOT_FOUND", "Not Found") : new Reply(200, new { username, rules });
                    }
                    if (method == "PUT")
                        return ReplaceRules(username, body);
                    if (method == "DELETE")
                        return _store.DeleteRules(username) ? new Reply(204) : Error(404, "NOT_FOUND", "Not Found");
                }
                return Error(405, "METHOD_NOT_ALLOWED", "Method not allowed");
            }
            return Error(404, "NOT_FOUND", "Request Path Not Found");
        }

        Reply GetUser(string userId)
        {
            // IsSuperuser doubles as the existence check, with null meaning no such user. The
            // password is never sent back.
            var superuser = _store.IsSuperuser(userId);
            if (superuser == null)
                return Error(404, "NOT_FOUND", "User not found");
            return new Reply(200, new { user_id = userId, is_superuser = superuser.Value });
        }

        Reply CreateUser(string body)
        {
            var user = JObject.Parse(body);
            var userId = (string)user["user_id"];
            var password = (string)user["password"];
            var isSuperuser = (bool?)user["is_superuser"] ?? false;
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
                return Error(400, "BAD_REQUEST", "user_id and password are required");
            // AddUser returning false is taken as a duplicate user_id and gives 409.
            if (!_store.AddUser(userId, password, isSuperuser))
                return Error(409, "ALREADY_EXISTS", "User already exists");
            return new Reply(201, new { user_id = userId, is_superuser = isSuperuser });
        }

        /// <summary>Body: [{username, rules}] (one object alone is taken as a list of one).</summary>
        Reply CreateRules(string body)
        {
            var token = JToken.Parse(body);
            // A bare object is wrapped as a list of one. A JSON value that is neither array nor
            // object fails the cast and gives 400.
            var entries = token is JArray array ? array.Children<JObject>().ToList() : new List<JObject> { (JObject)token };
            var parsed = new List<(string username, List<AclRule> rules)>();
            foreach (var entry in entries)
            {
                var username = (string)entry["username"];
                var rules = ParseRules(entry["rules"], out var error);
                // A bad rules list reports its own message even when username is also missing; the
                // fallback text covers only a missing username.
                if (string.IsNullOrEmpty(username) || rules == null)
                    return Error(400, "BAD_REQUEST", error ?? "username is required");
                parsed.Add((username, rules));
            }
            // Every entry is validated and checked for an existing rule set before any is stored,
            // so one bad or conflicting entry leaves the store unchanged.
            var existing = parsed.Where(p => _store.GetRules(p.username) != null).Select(p => p.username).ToList();
            if (existing.Count > 0)
                return Error(409, "ALREADY_EXISTS", "Users '" + string.Join(",", existing) + "' already exist");
            foreach (var p in parsed)
                _store.SetRules(p.username, p.rules, false);
            return new Reply(204);
        }

        Reply ReplaceRules(string username, string body)
        {
            // The username comes from the path; any username in the body is not read.
            var entry = JObject.Parse(body);
            var rules = ParseRules(entry["rules"], out var error);
            if (rules == null)
                return Error(400, "BAD_REQUEST", error);
            _store.SetRules(username, rules, true);
            return new Reply(204);
        }

        static List<AclRule> ParseRules(JToken token, out string error)
        {
            error = null;
            // A missing or non-array rules value, such as an object, is rejected here.
            if (!(token is JArray array))
            {
                error = "rules must be a list";
                return null;
            }
            // Fields of the wrong type make ToObject throw a JsonException, which Handle turns
            // into 400.
            var rules = array.ToObject<List<AclRule>>();
            foreach (var rule in rules)
            {
                // Checks run topic, then permission, then action, comparing case-sensitively. The
                // first failing rule ends parsing, and an empty list is valid.
                if (rule == null || string.IsNullOrEmpty(rule.topic))
                    error = "rule topic is required";
                else if (rule.permission != "allow" && rule.permission != "deny")
                    error = "permission must be allow or deny: " + rule.permission;
                else if (rule.action != "publish" && rule.action != "subscribe" && rule.action != "all")
                    error = "action must be publish, subscribe or all: " + rule.action;
                if (error != null)
                    return null;
            }
            return rules;
        }
    }
}
