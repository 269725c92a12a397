// Stand-in for the server-side Weekend Drops mod: an HttpListener answering /weekenddrops/* the way SPT
// does (zlib-compressed JSON envelope), over state kept in memory. Usable in-process by tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace WeekendDrops.Server
{
    public sealed partial class BackendServer : IDisposable
    {
        private const string RoutePrefix = "/weekenddrops/";

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            // Dictionary keys (weapon classes) keep their spelling; only property names go camelCase.
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false } },
            NullValueHandling = NullValueHandling.Ignore,
        };
        private static readonly JsonSerializer Json = JsonSerializer.Create(JsonSettings);

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<ServerState, JObject, object>> _routes;
        private readonly Random _random = new Random();
        private ServerState _state;
        private Thread _thread;

        /// <summary>Where the program's seed sits: state.json beside this assembly.</summary>
        public static string DefaultSeedPath =>
            Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? AppContext.BaseDirectory, "state.json");

        /// <summary>The address from SPT_BACKEND_URL, as the client reads it.</summary>
        public static string EnvironmentUrl =>
            Environment.GetEnvironmentVariable("SPT_BACKEND_URL") ?? "http://127.0.0.1:6969";

        /// <summary>An address on 127.0.0.1 with a port nothing listens on right now.</summary>
        public static string FreeLocalUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        public string BaseUrl { get; }
        public string SeedPath { get; }

        /// <summary>Echoes each request line; null keeps the server quiet.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        public BackendServer(string baseUrl, string seedPath = null)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            SeedPath = seedPath ?? DefaultSeedPath;
            _state = LoadSeed(SeedPath);
            _listener.Prefixes.Add(BaseUrl + "/");
            _routes = Routes();
        }

        public static ServerState LoadSeed(string path) =>
            JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(path), JsonSettings);

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "WeekendDrops server" };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
            _thread?.Join(2000);
        }

        /// <summary>Reads the state under the lock; return copies, not live lists, if kept past the call.</summary>
        public T Read<T>(Func<ServerState, T> read)
        {
            lock (_lock) return read(_state);
        }

        /// <summary>Changes the state under the lock, e.g. to arrange a test.</summary>
        public void Change(Action<ServerState> change)
        {
            lock (_lock) change(_state);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; } // stopped or disposed
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            int status = 200;
            JToken data = null;
            string error = null;
            try
            {
                // The mod's routes go by their name under the prefix; the few game routes by their whole path.
                string key = req.HttpMethod + " " + (path.StartsWith(RoutePrefix) ? path.Substring(RoutePrefix.Length) : path);
                if (!_routes.TryGetValue(key, out var route))
                {
                    status = 404;
                    error = "unknown route";
                }
                else
                {
                    var body = ReadBody(req);
                    // Serialized under the lock too: a reply may hold live parts of the state.
                    lock (_lock)
                    {
                        var result = route(_state, body);
                        if (result is Refusal r)
                        {
                            status = 400;
                            error = r.Code;
                        }
                        else
                        {
                            data = JToken.FromObject(result, Json);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is InvalidDataException)
            {
                // A body that does not inflate or parse, or a field of the wrong type.
                status = 400;
                error = "bad_request: " + ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                error = ex.Message;
            }

            Log?.WriteLine($"{req.HttpMethod} {path} -> {status}{(error != null ? " " + error : "")}");
            var envelope = new JObject
            {
                ["err"] = status == 200 ? 0 : status,
                ["errmsg"] = error,
                ["data"] = data ?? JValue.CreateNull(),
            };
            try
            {
                var bytes = Compress(envelope.ToString(Formatting.None));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // the client went away
        }

        // Bodies arrive zlib-compressed (first byte 0x78) or as plain JSON; an empty body reads as {}.
        private static JObject ReadBody(HttpListenerRequest req)
        {
            using var ms = new MemoryStream();
            req.InputStream.CopyTo(ms);
            var raw = ms.ToArray();
            string text;
            if (raw.Length > 0 && raw[0] == 0x78)
            {
                using var z = new ZLibStream(new MemoryStream(raw), CompressionMode.Decompress);
                using var sr = new StreamReader(z, Encoding.UTF8);
                text = sr.ReadToEnd();
            }
            else
            {
                text = Encoding.UTF8.GetString(raw);
            }
            if (string.IsNullOrWhiteSpace(text)) return new JObject();
            return JToken.Parse(text) as JObject ?? throw new JsonReaderException("body is not an object");
        }

        private static byte[] Compress(string text)
        {
            var input = Encoding.UTF8.GetBytes(text);
            using var ms = new MemoryStream();
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, leaveOpen: true))
                z.Write(input, 0, input.Length);
            return ms.ToArray();
        }

        // A refusal where the client judges by HTTP status alone: answered with 400.
        private sealed class Refusal
        {
            public string Code;
        }

        private static object Refuse(string code) => new Refusal { Code = code };

        private static object Result(object value) => new { result = value };
    }
}
