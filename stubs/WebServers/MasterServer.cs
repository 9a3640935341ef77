// Stand-in for the game's master server: location, server list and lobbies handed out on the game servers named in the settings.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WebServers
{
    public class Lobby
    {
        public int Pid { get; set; }
        public int Port { get; set; }
        public string Host { get; set; }
        public bool UseWss { get; set; }
        public string Started { get; set; }
        public string Code { get; set; }
        public bool IsTournament { get; set; }
        public Location Location { get; set; }
        [JsonPropertyName("private")]
        public bool Private { get; set; }
        [JsonIgnore]
        public GameServer Server { get; set; }
        [JsonIgnore]
        public bool InGame { get; set; }
    }

    public record Priority(string Type, string Value);

    public partial class StandInServers
    {
        private readonly Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();
        private int nextPid = 1000;

        private object Master(string route, string query)
        {
            Dictionary<string, string> args = ParseQuery(query);
            string code = Get(args, "code");
            switch (route)
            {
                case "GET /location":
                    return settings.Location;
                case "GET /servers/list":
                    return ServerList();
                case "GET /lobby/create":
                    return CreateLobby(ParsePriorities(query), args.ContainsKey("isTournament") && Get(args, "isTournament") != "false");
                case "GET /lobby/get":
                    return code != null && lobbies.TryGetValue(code, out Lobby lobby) ? lobby : new { error = "Lobby " + code + " not found" };
                case "GET /lobby/ingame":
                    if (code == null || !lobbies.TryGetValue(code, out Lobby ingame))
                    {
                        return new { error = "Lobby " + code + " not found" };
                    }
                    ingame.InGame = string.Equals(Get(args, "state"), "true", StringComparison.OrdinalIgnoreCase);
                    return new { code, ingame = ingame.InGame };
            }
            return null;
        }

        private List<Lobby> LobbiesOf(GameServer server)
        {
            return lobbies.Values.Where(l => l.Server == server).OrderBy(l => l.Pid).ToList();
        }

        private object ServerList()
        {
            var servers = settings.GameServers.Select(s =>
            {
                List<Lobby> active = LobbiesOf(s);
                return new
                {
                    server = s,
                    current = new { count = active.Count, activeLobbies = active },
                    ingame = active.Where(l => l.InGame).Select(l => l.Code).ToArray()
                };
            }).ToArray();
            return new { count = new { total = servers.Length, nonPrivate = servers.Length }, servers };
        }

        /// <summary>
        /// The game sends the priorities unencoded, so everything after "priorities=" up to "&isTournament" (or the end) is the JSON array.
        /// </summary>
        private static List<Priority> ParsePriorities(string query)
        {
            int start = query.IndexOf("priorities=");
            if (start < 0)
            {
                return new List<Priority>();
            }
            start += "priorities=".Length;
            int end = query.IndexOf("&isTournament", start);
            string json = Uri.UnescapeDataString(end < 0 ? query.Substring(start) : query.Substring(start, end - start));
            try
            {
                return JsonSerializer.Deserialize<List<Priority>>(json, JsonOptions) ?? new List<Priority>();
            }
            catch (JsonException)
            {
                return new List<Priority>();
            }
        }

        private object CreateLobby(List<Priority> priorities, bool isTournament)
        {
            string country = priorities.FirstOrDefault(p => p != null && p.Type == "country")?.Value;
            string continentCode = priorities.FirstOrDefault(p => p != null && p.Type == "continentCode")?.Value;
            List<GameServer> open = settings.GameServers.Where(s => LobbiesOf(s).Count < s.MaxServers).ToList();
            GameServer server = open.FirstOrDefault(s => !string.IsNullOrEmpty(country) && s.Location?.Country == country)
                ?? open.FirstOrDefault(s => !string.IsNullOrEmpty(continentCode) && s.Location?.ContinentCode == continentCode)
                ?? open.FirstOrDefault();
            Lobby recycled = server == null ? lobbies.Values.Where(l => !l.InGame).OrderBy(l => l.Pid).FirstOrDefault() : null;
            if (recycled != null)
            {
                lobbies.Remove(recycled.Code);
                server = recycled.Server;
            }
            if (server == null)
            {
                return new { error = "No lobby server available" };
            }

            int port = recycled?.Port ?? server.Port + 1;
            while (LobbiesOf(server).Any(l => l.Port == port))
            {
                port++;
            }
            string code;
            do
            {
                code = new string(Enumerable.Range(0, 5).Select(_ => (char)('A' + Random.Shared.Next(26))).ToArray());
            }
            while (lobbies.ContainsKey(code));

            Lobby lobby = new Lobby
            {
                Pid = nextPid++,
                Port = port,
                Host = server.Host,
                UseWss = settings.UseWss,
                Started = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
                Code = code,
                IsTournament = isTournament,
                Location = server.Location,
                Private = false,
                Server = server
            };
            lobbies[code] = lobby;
            return lobby;
        }
    }
}
