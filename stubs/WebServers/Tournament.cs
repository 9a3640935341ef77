// Stand-in for the game's tournament backend: tournament lobbies, their players and a billing stand-in that never confirms a deposit unless test code sets DepositsReceived.
using System.Text;

namespace WebServers
{
    public class TournamentPlayer
    {
        public string Address { get; set; }
        public string Tx { get; set; }
        public bool Paid { get; set; }
    }

    public class TournamentLobby
    {
        public string Code { get; set; }
        public string State { get; set; } = "lobby";
        public Dictionary<string, TournamentPlayer> Players { get; } = new Dictionary<string, TournamentPlayer>();
        public List<string> Payouts { get; } = new List<string>();
    }

    public partial class StandInServers
    {
        /// <summary>
        /// Whether deposits count as received; only test code sets it, nothing in a request or the settings can.
        /// </summary>
        internal static bool DepositsReceived = false;

        private static readonly string[] TournamentRoutes =
        {
            "POST /tournament/lobby/new", "POST /tournament/lobby/minigame", "POST /tournament/lobby/playerleft",
            "POST /tournament/lobby/delete", "POST /tournament/payin", "POST /tournament/payin/received", "POST /tournament/payout"
        };

        private readonly Dictionary<string, TournamentLobby> tournaments = new Dictionary<string, TournamentLobby>();
        private int tournamentCounter = 0;

        private object Tournament(string route, Dictionary<string, string> body)
        {
            if (!TournamentRoutes.Contains(route))
            {
                return null;
            }
            if (body == null)
            {
                return new { error = "request body is not a JSON object" };
            }
            if (Get(body, "secret") != settings.TournamentSecret)
            {
                return new { error = "invalid tournament secret" };
            }
            string lobbyId = Get(body, "lobbyId") ?? "";
            string connectionId = Get(body, "connectionId") ?? "";
            tournaments.TryGetValue(lobbyId, out TournamentLobby lobby);
            string missing = "Tournament lobby " + lobbyId + " not found";

            switch (route)
            {
                case "POST /tournament/lobby/new":
                    tournamentCounter++;
                    string id = "t-" + tournamentCounter + "-" + Get(body, "code");
                    tournaments[id] = new TournamentLobby { Code = Get(body, "code") };
                    return new { lobbyId = id };
                case "POST /tournament/lobby/minigame":
                    if (lobby == null)
                    {
                        return new { error = missing };
                    }
                    lobby.State = "minigame";
                    return new { lobbyId, state = lobby.State };
                case "POST /tournament/lobby/playerleft":
                    return new { lobbyId, connectionId, removed = lobby != null && lobby.Players.Remove(connectionId) };
                case "POST /tournament/lobby/delete":
                    return new { lobbyId, deleted = tournaments.Remove(lobbyId) };
                case "POST /tournament/payin":
                    if (lobby == null)
                    {
                        return new { error = missing };
                    }
                    string address = Get(body, "address") ?? "";
                    string tx = Convert.ToHexStringLower(Encoding.UTF8.GetBytes(lobbyId + "|" + connectionId + "|" + address + "|" + settings.DepositLovelace));
                    lobby.Players[connectionId] = new TournamentPlayer { Address = address, Tx = tx };
                    return new { tx };
                case "POST /tournament/payin/received":
                    if (DepositsReceived)
                    {
                        foreach (TournamentPlayer player in tournaments.Values.SelectMany(t => t.Players.Values).Where(p => p.Tx == Get(body, "txHash")))
                        {
                            player.Paid = true;
                        }
                    }
                    return new { received = DepositsReceived };
                default:
                    if (lobby == null)
                    {
                        return new { connectionId, error = missing };
                    }
                    if (!DepositsReceived)
                    {
                        return new { connectionId, error = "No deposit received for this tournament" };
                    }
                    lobby.Payouts.Add(connectionId);
                    return new { connectionId, error = "" };
            }
        }
    }
}
