/*
 * Starts a minigame once every connected client reports ready. On the server, Start gives each
 * lobby connection a new PrefabToPlace instance and marks the lobby in-game, while each client
 * calls readyUp one second after Start. When the server's count equals its connection count, it
 * fires ServerStart, has all clients fire ClientStart, hides the loading overlay, asks every
 * player's LobbyClient to spawn and destroys objects with the configured tags. The static tag
 * fields let one instance queue a tag that the next instance deletes.
 */
using UnityEngine;
using Mirror;
using Multiplayer.Lobby;
using System.Linq;

namespace Multiplayer.Minigames
{
    public class PlayersReadyForMinigameStart : NetworkBehaviour, LobbyNetworkManager.NetworkManagerEvents
    {

        /// <summary>
        /// Server-side count of readyUp calls, compared with == against the connection count on
        /// each call and, until the start, when a connection leaves.
        /// </summary>
        int readyUpConnections = 0;
        bool started = false;

        [SerializeField] private UnityEngine.Events.UnityEvent ClientStart;
        [SerializeField] private UnityEngine.Events.UnityEvent ServerStart;
        [SerializeField] private GameObject PrefabToPlace;
        [SerializeField] private string TagToDelete = "LobbyPlayer";
        public static string TagToDeleteAfterDestroyStatic = "";
        public static string TagToDeleteStatic = "";

        private void Start()
        {
            if (isClient) {
                HelperFunction.Wait(1f, delegate {
                    readyUp();
                });
            }
            if (isServer) {
                // Server creates new player objects for everyone currently connected and then replaces the existing object with the new one
                foreach (var item in LobbyNetworkManager.PLAYERS)
                {
                    GameObject oldObj = item.identity.gameObject;
                    // Every new player appears at the same fixed point with this object's
                    // rotation; true is Mirror's keepAuthority flag for the replaced object.
                    GameObject newPlayerObj = Instantiate(PrefabToPlace, new Vector3(2,1,-47), gameObject.transform.rotation);
                    NetworkServer.ReplacePlayerForConnection(item, newPlayerObj, true);
                }
                setLobbyIngame();
            }
        }

        [Server] 
        private void setLobbyIngame()
        {
            try {
                // Returns quietly when there is no lobby data or code; exceptions are logged so
                // they never leave Start.
                var code = LobbyNetworkManager.lobbyData?.code;
                if (string.IsNullOrEmpty(code)) return;
                LobbyNetworkManager.SetLobbyIngame(code, "true");
            } catch (System.Exception e) {
                Debug.Log(e);
            }
        }

        /// <summary>
        /// requiresAuthority false lets any client call this on the scene object.
        /// </summary>
        [Command(requiresAuthority = false)]
        void readyUp()
        {
            readyUpConnections += 1;
            // With three connections, the third call starts the game.
            if (readyUpConnections == NetworkServer.connections.Count)
            {
                StartMinigame();
            }
        }

        // A client that left before it reported ready is no longer waited for
        public void OnServerRemovePlayer(NetworkConnection conn)
        {
            if (isServer && !started && readyUpConnections > 0 && readyUpConnections == NetworkServer.connections.Count)
            {
                StartMinigame();
            }
        }

        private void StartMinigame()
        {
            started = true;
            ServerStart.Invoke();
            readyUpClientCallback();
            REFERENCE.UI.SceneLoadingOverlay.Hide();
            ApplyScriptsToPlayers();
        }

        // Runs for all the currently active connections, not for new connections in midgame
        [ClientRpc]
        void readyUpClientCallback()
        {
            ClientStart.Invoke();
            REFERENCE.UI.SceneLoadingOverlay.Hide(); 
            ApplyScriptsToPlayers();
        }

        /// <summary>
        /// Runs on the server and on every client through the Rpc.
        /// </summary>
        private void ApplyScriptsToPlayers() {
            foreach (GameObject obj in LobbyNetworkManager.GetAllConnectedPlayerGameObjects()) {
                obj.GetComponent<LobbyClient>().RequestSpawn();
            }
            if (TagToDelete != "") {
                GameObject[] destroyObjects = GameObject.FindGameObjectsWithTag(TagToDelete);
                foreach (var item in destroyObjects) {
                    Destroy(item);
                }
            }
            if (TagToDeleteStatic != "") {
                GameObject[] destroyObjects = GameObject.FindGameObjectsWithTag(TagToDeleteStatic);
                foreach (var item in destroyObjects) {
                    Destroy(item);
                }
                // Both statics are cleared so a queued tag is deleted only once.
                TagToDeleteStatic = "";
                TagToDeleteAfterDestroyStatic = "";
            }
        }

        private void OnDestroy()
        {
            // Passes the queued tag on, so the next instance's ApplyScriptsToPlayers deletes
            // objects with it.
            TagToDeleteStatic = TagToDeleteAfterDestroyStatic;
        }

    }
}
