/*
 * Keeps a server-owned list of finished minigame results, which Mirror's SyncList replicates to
 * clients. Adding a result also triggers the tournament payout for its placements.
 */
using UnityEngine;
using System.Linq;
using Multiplayer.Minigames;
using Mirror;
using UnityEngine.SceneManagement;

namespace Multiplayer.Lobby
{
    public class LobbyLeaderboard : NetworkBehaviour
    {
        public static LobbyLeaderboard instance;

        /// <summary>
        /// Only the server adds entries; clients receive the additions through synchronisation.
        /// </summary>
        public readonly SyncList<LeaderboardEntry> leaderboard = new SyncList<LeaderboardEntry>();

        public interface ILeaderboardEntry
        {
            public void ApplyLeaderboardEntry();
        }

        public struct PlayerPlacement
        {
            public int placement;
            public int conId;

            public PlayerPlacement(int placement, int conId)
            {
                this.placement = placement;
                this.conId = conId;
            }
        }

        /// <summary>
        /// Stores the scene by name so that GetMinigame can match the entry to a Minigame later.
        /// </summary>
        public struct LeaderboardEntry
        {
            public string minigameScene;
            public PlayerPlacement[] playerPlacements;

            public LeaderboardEntry(Scene scene, PlayerPlacement[] entries)
            {
                minigameScene = scene.name;
                playerPlacements = entries;
            }
            public LeaderboardEntry(string scene, PlayerPlacement[] entries)
            {
                minigameScene = scene;
                playerPlacements = entries;
            }

            public Minigame GetMinigame()
            {
                // The scene name is copied to a local because a lambda inside a struct member
                // cannot capture this. First throws when no Minigame has a matching scene string.
                string s = minigameScene;
                return FindObjectsOfType<Minigame>().Where(a => a.scene == s).First();
            }
        }


        private void Start()
        {
            // Assigned in Start, so code that reads instance during Awake still sees the previous
            // value or null.
            instance = this;
        }

        [Server]
        public void AddLeaderboardEntry(Scene scene, PlayerPlacement[] entries)
        {
            AddLeaderboardEntry(scene.name, entries);
        }
        [Server]
        public void AddLeaderboardEntry(string scene, PlayerPlacement[] entries)
        {
            leaderboard.Add(new LeaderboardEntry(scene, entries));
            // The payout receives the same placements array that the new entry holds.
            Tournament.LobbyTournament.PayOutWinner(entries);
            Debug.Log($"{leaderboard.Last().minigameScene}, {leaderboard.Last().playerPlacements.Length.ToString()} players paticipated");
        }
    }
}
