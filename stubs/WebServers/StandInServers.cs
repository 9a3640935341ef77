// Stand-in for the game's master server, tournament backend, achievement server, TorreRa listings API and IPFS gateways: one HttpListener on 127.0.0.1 that tells the services apart by the X-Original-Host header.
using System.Net;
using System.Text;
using System.Text.Json;

namespace WebServers
{
    public record Location(string Country, string Timezone, string City, string Continent, string ContinentCode);

    public record GameServer(string Host, string Url, string Ip, int Port, int MaxServers, Location Location);

    public class Settings
    {
        public int Port { get; set; } = 5180;
        public Location Location { get; set; }
        public List<GameServer> GameServers { get; set; } = new List<GameServer>();
        public bool UseWss { get; set; }
        public string AchievementKey { get; set; }
        public string TournamentSecret { get; set; }
        public long DepositLovelace { get; set; }
        public string ListingsFile { get; set; } = "listings.json";
        public string IpfsFolder { get; set; } = "ipfs";
    }

    public partial class StandInServers
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly string[] IpfsHosts =
        {
            "ipfs.infura.io", "gateway.ipfs.io", "gateway.pinata.cloud", "ipfs.blockfrost.dev", "ipfs.io", "ipfs.2read.net"
        };

        private readonly Settings settings;
        private readonly string settingsFolder;
        private HttpListener listener;

        public int Port { get; private set; }

        private StandInServers(string settingsPath)
        {
            string fullPath = Path.GetFullPath(settingsPath);
            settingsFolder = Path.GetDirectoryName(fullPath);
            settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(fullPath), JsonOptions);
        }

        /// <summary>
        /// Loads the settings and starts listening; port -1 takes the port from the settings, 0 picks a free one.
        /// </summary>
        public static StandInServers Start(string settingsPath, int port = -1)
        {
            StandInServers servers = new StandInServers(settingsPath);
            if (port < 0)
            {
                port = servers.settings.Port;
            }
            if (port == 0)
            {
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            servers.listener = new HttpListener();
            servers.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            servers.listener.Start();
            servers.Port = port;
            new Thread(servers.Loop) { IsBackground = true }.Start();
            return servers;
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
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
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string host = (context.Request.Headers["X-Original-Host"] ?? "").Trim().ToLowerInvariant();
            string raw = context.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            string query = q < 0 ? "" : raw.Substring(q + 1);
            string route = context.Request.HttpMethod + " " + path;

            if (IpfsHosts.Contains(host))
            {
                ServeIpfs(context, route);
                return;
            }
            object answer = null;
            if (host == "gameserver.example:9000")
            {
                answer = path.StartsWith("/tournament/") ? Tournament(route, ReadBody(context)) : Master(route, query);
            }
            else if (host == "gameserver.example:8080")
            {
                answer = Achievements(route, path, context);
            }
            else if (host == "torrera.io" && route == "GET /api/v2/listings")
            {
                answer = Listings();
            }
            if (answer == null)
            {
                Send(context, 404, new { error = "No route " + route + " on host '" + host + "'" });
                return;
            }
            Send(context, 200, answer);
        }

        private static void Send(HttpListenerContext context, int status, object answer)
        {
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(answer, answer.GetType(), JsonOptions);
            SendBytes(context, status, "application/json", bytes);
        }

        private static void SendBytes(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The top-level properties of a JSON object body as strings (numbers and booleans as their JSON text); null when the body is not a JSON object.
        /// </summary>
        private static Dictionary<string, string> ReadBody(HttpListenerContext context)
        {
            using StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            try
            {
                using JsonDocument document = JsonDocument.Parse(reader.ReadToEnd());
                Dictionary<string, string> body = new Dictionary<string, string>();
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    body[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
                return body;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                args[key] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            return args;
        }

        private static string Get(Dictionary<string, string> args, string key)
        {
            return args != null && args.TryGetValue(key, out string value) ? value : null;
        }
    }
}
