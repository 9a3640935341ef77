/*
 * Fetches this client's location from the master server once, and the server list on a repeating
 * interval. Both are stored in statics that other lobby code reads, such as MakeLobbyPriority.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Multiplayer.Lobby
{
    public class LobbyServerInitHttpRequest : MonoBehaviour
    {
        public static JSON.Location location;
        public static JSON.ServerList serverList;
        void Start()
        {
            Networking.Fetch($"{Multiplayer.Lobby.LobbyNetworkManager.masterserverUrl}/location",
            (res) =>
            {
                // Stays null until this reply arrives, and also stays null if the request fails.
                location = JSON.parse<JSON.Location>(res);
                Debug.Log(res);
            },
            (err) =>
            {
                // Failures are shown to the player as well as logged.
                REFERENCE.UI.GameInformation.Display(err, 10, Enumerators.TextAnimationType.FLOATING);
                Debug.LogError(err);
            });

            HelperFunction.Interval(20, () => { fetchServerList(); });
        }

        public void fetchServerList()
        {
            Networking.Fetch($"{Multiplayer.Lobby.LobbyNetworkManager.masterserverUrl}/servers/list",
            res =>
            {
                // Each reply replaces the previous list; a failed fetch keeps the old one.
                serverList = JSON.parse<JSON.ServerList>(res);
            },
            err =>
            {
                REFERENCE.UI.GameInformation.Display(err, 10, Enumerators.TextAnimationType.FLOATING);
                Debug.LogError(err);
            });
        }
    }
}
