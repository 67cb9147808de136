// Stand-in for the game's cloud servers (the Kii Cloud REST API and the maker's own server, which are not
// rebuilt): an HttpListener on 127.0.0.1 that answers, in the Kii REST style, the requests the game's cloud
// classes send, keeping everything in memory until Stop:
//   POST   /api/apps/{app}/users                       register (409 when the login name is taken)
//   POST   /api/apps/{app}/oauth2/token                log in with username/password, gives an access token
//   GET/POST/DELETE /api/apps/{app}/users/me           read, update (merge) or delete the token's user
//   .../buckets/{bucket}/objects[/{id}]                make (POST), replace (PUT), read (GET), delete (DELETE)
//   .../buckets/{bucket}/query                         clauses all/eq/in/and, orderBy, bestEffortLimit, COUNT
//   .../buckets/{bucket}/objects/{id}/body[/publish]   a file kept with an object, and its public URL
//   DELETE .../buckets/{bucket}                        drop a bucket
// Buckets are the app's (/api/apps/{app}/buckets/...), the user's (.../users/me/buckets/...) or a group's.
// Every /api/apps/{app} request must carry X-Kii-AppID equal to {app}; answers carry the Date header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public static class Server
    {
        sealed class Answer
        {
            public int Code;
            public byte[] Data;
            public string ContentType;
        }

        sealed class Body
        {
            public byte[] Data;
            public string ContentType;
        }

        static readonly object s_lock = new object();
        static HttpListener s_listener;
        static Thread s_thread;

        static Dictionary<string, JObject> s_users;
        static Dictionary<string, string> s_passwords;
        static Dictionary<string, string> s_tokens;
        static Dictionary<string, Dictionary<string, JObject>> s_buckets;
        static Dictionary<string, Body> s_bodies;
        static Dictionary<string, string> s_published;
        static long s_nextNumber;

        /// <summary>The address the game is pointed at (e.g. "http://127.0.0.1:50123"), null when stopped.</summary>
        public static string BaseUrl { get; private set; }

        /// <summary>Starts on a free port; returns the base URL.</summary>
        public static string Start()
        {
            return Start(0);
        }

        /// <summary>Starts on the given port (0: a free one), with nothing stored; returns the base URL.</summary>
        public static string Start(int port)
        {
            lock (s_lock)
            {
                if (s_listener != null)
                    throw new InvalidOperationException("the cloud stand-in is already running at " + BaseUrl);
                if (port == 0)
                    port = FreePort();
                s_users = new Dictionary<string, JObject>();
                s_passwords = new Dictionary<string, string>();
                s_tokens = new Dictionary<string, string>();
                s_buckets = new Dictionary<string, Dictionary<string, JObject>>();
                s_bodies = new Dictionary<string, Body>();
                s_published = new Dictionary<string, string>();
                s_nextNumber = 100000;
                BaseUrl = "http://127.0.0.1:" + port;
                s_listener = new HttpListener();
                s_listener.Prefixes.Add(BaseUrl + "/");
                s_listener.Start();
                HttpListener listener = s_listener;
                s_thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "CloudServer" };
                s_thread.Start();
                return BaseUrl;
            }
        }

        public static void Stop()
        {
            HttpListener listener;
            Thread thread;
            lock (s_lock)
            {
                listener = s_listener;
                thread = s_thread;
                s_listener = null;
                s_thread = null;
                BaseUrl = null;
            }
            if (listener == null)
                return;
            listener.Close();
            thread.Join(5000);
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Answer answer;
                try
                {
                    lock (s_lock)
                        answer = Handle(context.Request);
                }
                catch (Exception ex)
                {
                    answer = Error(500, "INTERNAL_SERVER_ERROR", ex.Message);
                }
                try
                {
                    HttpListenerResponse response = context.Response;
                    response.StatusCode = answer.Code;
                    response.Headers["Date"] = DateTime.UtcNow.ToString("r");
                    if (answer.Data != null)
                    {
                        response.ContentType = answer.ContentType;
                        response.ContentLength64 = answer.Data.Length;
                        response.OutputStream.Write(answer.Data, 0, answer.Data.Length);
                    }
                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        static Answer Handle(HttpListenerRequest request)
        {
            byte[] sent;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                sent = ms.ToArray();
            }
            List<string> path = request.Url.AbsolutePath.TrimStart('/').Split('/').Select(Uri.UnescapeDataString).ToList();
            if (path.Count > 1 && path[path.Count - 1].Length == 0)
                path.RemoveAt(path.Count - 1);
            string method = request.HttpMethod.ToUpperInvariant();

            if (path.Count == 2 && path[0] == "published" && method == "GET")
            {
                string bodyKey;
                Body published;
                if (s_published.TryGetValue(path[1], out bodyKey) && s_bodies.TryGetValue(bodyKey, out published))
                    return new Answer { Code = 200, Data = published.Data, ContentType = published.ContentType };
                return Error(404, "OBJECT_BODY_NOT_FOUND", "no such published body");
            }
            if (path.Count < 4 || path[0] != "api" || path[1] != "apps")
                return Error(404, "NOT_FOUND", "unknown path " + request.Url.AbsolutePath);
            if ((request.Headers["X-Kii-AppID"] ?? string.Empty) != path[2])
                return Error(400, "WRONG_APP", "X-Kii-AppID does not match the app of the path");

            string userId = null;
            string authorization = request.Headers["Authorization"];
            if (!string.IsNullOrEmpty(authorization))
            {
                // An Authorization value without the "Bearer " prefix is taken whole as the token
                // in this stub, whereas the real service expects the Bearer scheme.
                string token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : authorization;
                if (!s_tokens.TryGetValue(token, out userId))
                    return Error(401, "WRONG_TOKEN", "the access token is not known");
            }

            List<string> rest = path.Skip(3).ToList();
            if (rest.Count == 2 && rest[0] == "oauth2" && rest[1] == "token" && method == "POST")
                return Login(ParseObject(sent));
            if (rest.Count == 1 && rest[0] == "users" && method == "POST")
                return Register(ParseObject(sent));
            if (rest.Count >= 2 && rest[0] == "users" && rest[1] == "me")
            {
                if (userId == null)
                    return Error(401, "UNAUTHORIZED", "no access token");
                if (rest.Count == 2)
                    return Me(method, userId, sent);
                if (rest.Count >= 4 && rest[2] == "buckets")
                    return BucketRequest(method, "user:" + userId + ":" + rest[3], rest.Skip(4).ToList(), userId, request, sent);
            }
            // Group buckets are served for any group name, and no ACL is checked for any bucket or
            // object here, so any caller reaches them; the real service checks each request
            // against the bucket's and object's ACL.
            if (rest.Count >= 4 && rest[0] == "groups" && rest[2] == "buckets")
                return BucketRequest(method, "group:" + rest[1] + ":" + rest[3], rest.Skip(4).ToList(), userId, request, sent);
            if (rest.Count >= 2 && rest[0] == "buckets")
                return BucketRequest(method, "app:" + rest[1], rest.Skip(2).ToList(), userId, request, sent);
            return Error(404, "NOT_FOUND", method + " " + request.Url.AbsolutePath + " is not answered");
        }

        // ---- users ----

        static Answer Register(JObject sent)
        {
            string loginName = sent.Value<string>("loginName");
            string password = sent.Value<string>("password");
            if (string.IsNullOrEmpty(loginName) || password == null)
                return Error(400, "INVALID_INPUT_DATA", "loginName and password are needed");
            if (FindUser(loginName) != null)
                return Error(409, "USER_ALREADY_EXISTS", "loginName " + loginName + " is taken");
            JObject user = new JObject();
            foreach (JProperty p in sent.Properties())
                if (p.Name != "password")
                    user[p.Name] = p.Value.DeepClone();
            string id = Guid.NewGuid().ToString("N");
            user["userID"] = id;
            user["internalUserID"] = ++s_nextNumber;
            s_users[id] = user;
            s_passwords[id] = password;
            JObject answer = new JObject();
            answer["userID"] = id;
            answer["loginName"] = loginName;
            answer["internalUserID"] = user["internalUserID"];
            return Json(201, answer);
        }

        static Answer Login(JObject sent)
        {
            JObject user = FindUser(sent.Value<string>("username"));
            if (user == null || s_passwords[user.Value<string>("userID")] != sent.Value<string>("password"))
                return Error(400, "invalid_grant", "wrong user name or password");
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            s_tokens[token] = user.Value<string>("userID");
            JObject answer = new JObject();
            answer["id"] = user["userID"];
            answer["access_token"] = token;
            answer["expires_in"] = int.MaxValue;
            answer["token_type"] = "Bearer";
            return Json(200, answer);
        }

        static Answer Me(string method, string userId, byte[] sent)
        {
            JObject user;
            if (!s_users.TryGetValue(userId, out user))
                return Error(404, "USER_NOT_FOUND", "the user was deleted");
            if (method == "GET")
                return Json(200, user);
            if (method == "DELETE")
            {
                s_users.Remove(userId);
                s_passwords.Remove(userId);
                foreach (string token in s_tokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
                    s_tokens.Remove(token);
                return new Answer { Code = 204 };
            }
            if (method == "POST")
            {
                JObject fields = ParseObject(sent);
                string loginName = fields.Value<string>("loginName");
                if (loginName != null)
                {
                    JObject owner = FindUser(loginName);
                    if (owner != null && owner != user)
                        return Error(409, "USER_ALREADY_EXISTS", "loginName " + loginName + " is taken");
                }
                foreach (JProperty p in fields.Properties())
                    if (p.Name != "userID" && p.Name != "internalUserID" && p.Name != "password")
                        user[p.Name] = p.Value.DeepClone();
                return Json(200, user);
            }
            return Error(405, "METHOD_NOT_ALLOWED", method + " users/me");
        }

        static JObject FindUser(string loginName)
        {
            return s_users.Values.FirstOrDefault(u => u.Value<string>("loginName") == loginName);
        }

        // ---- buckets ----

        static Answer BucketRequest(string method, string bucketKey, List<string> rest, string userId, HttpListenerRequest request, byte[] sent)
        {
            Dictionary<string, JObject> bucket;
            s_buckets.TryGetValue(bucketKey, out bucket);
            if (rest.Count == 0 && method == "DELETE")
            {
                if (bucket == null)
                    return Error(404, "BUCKET_NOT_FOUND", bucketKey);
                s_buckets.Remove(bucketKey);
                return new Answer { Code = 204 };
            }
            if (rest.Count == 1 && rest[0] == "query" && method == "POST")
                return Query(bucket, ParseObject(sent));
            if (rest.Count == 1 && rest[0] == "objects" && method == "POST")
                return SaveObject(bucketKey, Guid.NewGuid().ToString("N"), ParseObject(sent), userId);
            if (rest.Count < 2 || rest[0] != "objects")
                return Error(404, "NOT_FOUND", "bucket path " + string.Join("/", rest));

            string id = rest[1];
            JObject found = null;
            if (bucket != null)
                bucket.TryGetValue(id, out found);
            if (rest.Count == 2)
            {
                if (method == "PUT")
                    return SaveObject(bucketKey, id, ParseObject(sent), userId);
                if (found == null)
                    return Error(404, "OBJECT_NOT_FOUND", id);
                if (method == "GET")
                    return Json(200, found);
                if (method == "DELETE")
                {
                    bucket.Remove(id);
                    s_bodies.Remove(bucketKey + "/" + id);
                    return new Answer { Code = 204 };
                }
            }
            if (found == null)
                return Error(404, "OBJECT_NOT_FOUND", id);
            string bodyKey = bucketKey + "/" + id;
            if (rest.Count == 3 && rest[2] == "body")
            {
                if (method == "PUT")
                {
                    s_bodies[bodyKey] = new Body { Data = sent, ContentType = request.ContentType ?? "application/octet-stream" };
                    JObject answer = new JObject();
                    answer["modifiedAt"] = Now();
                    return Json(200, answer);
                }
                Body body;
                if (method == "GET" && s_bodies.TryGetValue(bodyKey, out body))
                    return new Answer { Code = 200, Data = body.Data, ContentType = body.ContentType };
                return Error(404, "OBJECT_BODY_NOT_FOUND", id);
            }
            if (rest.Count == 4 && rest[2] == "body" && rest[3] == "publish" && method == "POST")
            {
                if (!s_bodies.ContainsKey(bodyKey))
                    return Error(404, "OBJECT_BODY_NOT_FOUND", id);
                string key = Guid.NewGuid().ToString("N");
                s_published[key] = bodyKey;
                JObject answer = new JObject();
                answer["url"] = BaseUrl + "/published/" + key;
                answer["expiresAt"] = long.MaxValue;
                return Json(201, answer);
            }
            return Error(404, "NOT_FOUND", method + " object path " + string.Join("/", rest));
        }

        static Answer SaveObject(string bucketKey, string id, JObject fields, string userId)
        {
            Dictionary<string, JObject> bucket;
            if (!s_buckets.TryGetValue(bucketKey, out bucket))
                s_buckets[bucketKey] = bucket = new Dictionary<string, JObject>();
            JObject old;
            bool made = !bucket.TryGetValue(id, out old);
            JObject obj = new JObject();
            foreach (JProperty p in fields.Properties())
                if (!p.Name.StartsWith("_"))
                    obj[p.Name] = p.Value.DeepClone();
            long now = Now();
            obj["_id"] = id;
            obj["_owner"] = made ? (JToken)(userId ?? string.Empty) : old["_owner"];
            obj["_created"] = made ? now : old.Value<long>("_created");
            obj["_modified"] = now;
            obj["_version"] = made ? "1" : (old.Value<int>("_version") + 1).ToString();
            bucket[id] = obj;
            JObject answer = new JObject();
            if (made)
            {
                answer["objectID"] = id;
                answer["createdAt"] = now;
                answer["dataType"] = "application/json";
                return Json(201, answer);
            }
            answer["modifiedAt"] = now;
            return Json(200, answer);
        }

        static Answer Query(Dictionary<string, JObject> bucket, JObject sent)
        {
            JObject bucketQuery = sent["bucketQuery"] as JObject;
            if (bucketQuery == null)
                return Error(400, "INVALID_INPUT_DATA", "bucketQuery is needed");
            JObject clause = bucketQuery["clause"] as JObject;
            IEnumerable<JObject> all = bucket == null ? Enumerable.Empty<JObject>() : bucket.Values;
            List<JObject> results = new List<JObject>();
            foreach (JObject obj in all)
            {
                bool? match = Matches(clause, obj);
                if (match == null)
                    return Error(400, "QUERY_NOT_SUPPORTED", "clause " + clause);
                if (match.Value)
                    results.Add(obj);
            }
            string orderBy = bucketQuery.Value<string>("orderBy");
            if (!string.IsNullOrEmpty(orderBy))
            {
                bool descending = bucketQuery.Value<bool?>("descending") ?? false;
                results.Sort((a, b) => Compare(a[orderBy], b[orderBy]) * (descending ? -1 : 1));
            }
            JArray aggregations = bucketQuery["aggregations"] as JArray;
            JObject answer = new JObject();
            if (aggregations != null)
            {
                JObject values = new JObject();
                foreach (JObject aggregation in aggregations.Children<JObject>())
                {
                    if (aggregation.Value<string>("type") != "COUNT")
                        return Error(400, "QUERY_NOT_SUPPORTED", "aggregation " + aggregation);
                    values[aggregation.Value<string>("putAggregationInto")] = results.Count;
                }
                answer["aggregations"] = values;
                return Json(200, answer);
            }
            // Only the first bestEffortLimit results come back and no nextPaginationKey is given,
            // nor is a sent paginationKey read, unlike the real service, which lets the caller
            // page through the rest with that key.
            int limit = sent.Value<int?>("bestEffortLimit") ?? 0;
            if (limit > 0 && results.Count > limit)
                results = results.Take(limit).ToList();
            answer["queryDescription"] = "WHERE " + (clause == null ? "all" : clause.ToString(Formatting.None));
            answer["results"] = new JArray(results.Select(r => r.DeepClone()));
            return Json(200, answer);
        }

        // True or false, or null for a clause this stand-in does not know.
        static bool? Matches(JObject clause, JObject obj)
        {
            string type = clause == null ? "all" : clause.Value<string>("type");
            switch (type)
            {
                case "all":
                    return true;
                case "eq":
                    return SameValue(obj[clause.Value<string>("field")], clause["value"]);
                case "in":
                    JToken field = obj[clause.Value<string>("field")];
                    JArray values = clause["values"] as JArray;
                    return values != null && values.Any(v => SameValue(field, v));
                case "and":
                    JArray clauses = clause["clauses"] as JArray;
                    if (clauses == null)
                        return null;
                    bool all = true;
                    foreach (JObject inner in clauses.Children<JObject>())
                    {
                        bool? match = Matches(inner, obj);
                        if (match == null)
                            return null;
                        all &= match.Value;
                    }
                    return all;
                // Clause types other than all, eq, in and and (such as range, prefix, or, not and
                // hasField, which the real service answers) make the whole query fail with 400
                // QUERY_NOT_SUPPORTED in this stub.
                default:
                    return null;
            }
        }

        static bool SameValue(JToken stored, JToken wanted)
        {
            bool storedNull = stored == null || stored.Type == JTokenType.Null;
            bool wantedNull = wanted == null || wanted.Type == JTokenType.Null;
            if (storedNull || wantedNull)
                return storedNull && wantedNull;
            if (IsNumber(stored) && IsNumber(wanted))
                return stored.Value<double>() == wanted.Value<double>();
            return JToken.DeepEquals(stored, wanted);
        }

        static int Compare(JToken a, JToken b)
        {
            bool aNull = a == null || a.Type == JTokenType.Null;
            bool bNull = b == null || b.Type == JTokenType.Null;
            if (aNull || bNull)
                return aNull == bNull ? 0 : (aNull ? -1 : 1);
            if (IsNumber(a) && IsNumber(b))
                return a.Value<double>().CompareTo(b.Value<double>());
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        static bool IsNumber(JToken token)
        {
            return token.Type == JTokenType.Integer || token.Type == JTokenType.Float;
        }

        // ---- plumbing ----

        static JObject ParseObject(byte[] sent)
        {
            if (sent.Length == 0)
                return new JObject();
            return JObject.Parse(Encoding.UTF8.GetString(sent));
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        static Answer Json(int code, JToken body)
        {
            return new Answer { Code = code, Data = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), ContentType = "application/json" };
        }

        static Answer Error(int code, string errorCode, string message)
        {
            JObject body = new JObject();
            body["errorCode"] = errorCode;
            body["message"] = message;
            return Json(code, body);
        }
    }
}
