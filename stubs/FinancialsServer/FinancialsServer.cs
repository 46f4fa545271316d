// Stand-in for the VelviNix Financials CiA REST server: serves the search resources that FinancialsClient
// calls from the JSON data file beside it, filtering the records by the query, and the OAuth token endpoint.
// Requests must carry the basic user or a bearer token that it issued; anything else gets 401.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class FinancialsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        private readonly JObject _data;
        private readonly string _user, _password, _clientId, _clientSecret;

        public FinancialsServer(int port, string user, string password, string client_id, string client_secret, string data_path)
        {
            _user = user;
            _password = password;
            _clientId = client_id;
            _clientSecret = client_secret;
            _data = JObject.Parse(File.ReadAllText(data_path));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int TokensIssued => _tokens.Count;

        public static void Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: FinancialsServer.exe PORT USER PASSWORD CLIENT_ID CLIENT_SECRET [DATA_FILE]");
                Environment.Exit(2);
            }

            var data_path = args.Length > 5 ? args[5] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "financials-data.json");

            using (var server = new FinancialsServer(int.Parse(args[0]), args[1], args[2], args[3], args[4], data_path))
            {
                server.Start();
                Console.WriteLine($"VelviNix Financials stand-in listening on http://127.0.0.1:{args[0]}/ (Ctrl+C to stop)");
                Task.Delay(-1).Wait();
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            try
            {
                if (path == "oauth2/access_token")
                {
                    IssueToken(context);
                }
                else if (!IsAuthorised(context.Request.Headers["Authorization"]))
                {
                    Reply(context, 401, "Unauthorized");
                }
                else if (_data[path] is JObject resource)
                {
                    var records = ((JArray)resource["records"]).Children<JObject>()
                        .Where(record => Matches(record, resource["parameters"] as JObject, context.Request.QueryString)).ToList();
                    Reply(context, 200, (bool)resource["collection"]
                        ? new JObject { ["DataSet"] = new JArray(records), ["TotalRecordCount"] = records.Count }.ToString()
                        : new JArray(records).ToString());
                }
                else
                {
                    Reply(context, 404, $"No resource '{path}'.");
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, ex.Message);
            }
        }

        private void IssueToken(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var form = body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
            string Field(string name) => form.TryGetValue(name, out var value) ? value : null;

            var client_ok = Field("client_id") == _clientId && Field("client_secret") == _clientSecret;
            var grant_ok = Field("grant_type") == "client_credentials"
                || (Field("grant_type") == "password" && Field("username") == _user && Field("password") == _password);

            if (!client_ok || !grant_ok)
            {
                Reply(context, 401, new JObject { ["error"] = "invalid_client" }.ToString());
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = true;
            Reply(context, 200, new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 }.ToString());
        }

        private bool IsAuthorised(string authorization)
        {
            if (authorization == null)
            {
                return false;
            }

            if (authorization.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return _tokens.ContainsKey(authorization.Substring(7));
            }

            var basic = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_user}:{_password}"))}";
            return authorization == basic;
        }

        /// <summary>
        /// Each query parameter names a record field (itself, or the field the resource's "parameters" map gives it):
        /// the field must equal the value (ignoring case), or for a "first..last" value, hold a date in that range.
        /// A parameter that names no field of the record is ignored.
        /// </summary>
        private static bool Matches(JObject record, JObject parameters, System.Collections.Specialized.NameValueCollection query)
        {
            foreach (var name in query.AllKeys.Where(key => key != null))
            {
                var field_name = (string)parameters?[name] ?? name;
                var field = record.Properties().FirstOrDefault(p => string.Equals(p.Name, field_name, StringComparison.OrdinalIgnoreCase))?.Value;
                if (field == null)
                {
                    continue;
                }

                var value = query[name];
                var range = value.Split(new[] { ".." }, StringSplitOptions.None);

                if (range.Length == 2)
                {
                    var date = (DateTime)field;
                    if ((range[0] != "" && date < DateTime.Parse(range[0], CultureInfo.InvariantCulture))
                        || (range[1] != "" && date > DateTime.Parse(range[1], CultureInfo.InvariantCulture)))
                    {
                        return false;
                    }
                }
                else if (!string.Equals(Convert.ToString(((JValue)field).Value, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
