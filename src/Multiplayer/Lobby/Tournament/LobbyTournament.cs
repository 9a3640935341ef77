/*
 * Talks to the tournament backend under the master server's URL for a lobby started as a
 * tournament: it registers the lobby, reports the start of a minigame, players who left and the
 * lobby's end, asks for a player's deposit transaction, checks whether a deposit arrived and asks
 * for the winner's payout. Every call sends ServerSecrets.TournamentSecretKey; an answer with an
 * error throws, except the payout's, which goes to LobbyClient.PayOutReceived as it is. Calls about
 * the lobby do nothing while no tournament lobby is registered.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Multiplayer.Lobby.Tournament
{
    public static class LobbyTournament
    {
        public static string TournamentLobbyId { get; private set; }

        [Serializable]
        public class PayOutWinnerJSON
        {
            public string connectionId;
            public string error;
        }

        [Serializable]
        private class Request
        {
            public string secret;
            public string code;
            public string lobbyId;
            public string connectionId;
            public string address;
            public string txHash;
        }

        [Serializable]
        private class Response
        {
            public string error;
            public string lobbyId;
            public string tx;
            public bool received;
        }

        private static async Task<string> Post(string route, Request request)
        {
            request.secret = ServerSecrets.TournamentSecretKey;
            DownloadHandler handler = await Networking.FetchAsync($"{LobbyNetworkManager.masterserverUrl}/tournament{route}", "POST", JSON.stringify(request));
            return handler.text;
        }

        private static async Task<Response> Call(string route, Request request)
        {
            Response response = JSON.parse<Response>(await Post(route, request));
            if (!string.IsNullOrEmpty(response.error))
            {
                throw new Exception(response.error);
            }
            return response;
        }

        public static async Task NewTournamentLobby()
        {
            Response response = await Call("/lobby/new", new Request { code = LobbyNetworkManager.lobbyData?.code });
            TournamentLobbyId = response.lobbyId;
        }

        public static async Task UpdateLobbyStateToMinigame()
        {
            if (string.IsNullOrEmpty(TournamentLobbyId))
            {
                return;
            }
            await Call("/lobby/minigame", new Request { lobbyId = TournamentLobbyId });
        }

        public static async Task PlayerLeft(string connectionId)
        {
            if (string.IsNullOrEmpty(TournamentLobbyId))
            {
                return;
            }
            await Call("/lobby/playerleft", new Request { lobbyId = TournamentLobbyId, connectionId = connectionId });
        }

        public static async Task DeleteTournamentLobby()
        {
            if (string.IsNullOrEmpty(TournamentLobbyId))
            {
                return;
            }
            await Call("/lobby/delete", new Request { lobbyId = TournamentLobbyId });
            TournamentLobbyId = null;
        }

        public static async Task<string> PayIn(string lobbyId, string connectionId, string address)
        {
            Response response = await Call("/payin", new Request { lobbyId = lobbyId, connectionId = connectionId, address = address });
            return response.tx;
        }

        public static async Task<bool> PayInReceived(string txHash)
        {
            Response response = await Call("/payin/received", new Request { txHash = txHash });
            return response.received;
        }

        /// <summary>
        /// Pays out the first player placed first and hands the answer to the server's LobbyClient.
        /// </summary>
        public static async void PayOutWinner(LobbyLeaderboard.PlayerPlacement[] placements)
        {
            if (string.IsNullOrEmpty(TournamentLobbyId) || !placements.Any(p => p.placement == 1))
            {
                return;
            }
            string winner = placements.First(p => p.placement == 1).conId.ToString();
            string answer = await Post("/payout", new Request { lobbyId = TournamentLobbyId, connectionId = winner });
            UnityEngine.Object.FindObjectOfType<LobbyClient>()?.PayOutReceived(JSON.parse<PayOutWinnerJSON>(answer));
        }
    }
}
