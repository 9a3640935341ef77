/*
 * Configures the Mirror network manager and its WebSocket transport from static settings and
 * command-line flags. It creates, looks up and flags lobbies on the master server over HTTP, and
 * handles the connection lifecycle on server and client. The menu fills statics such as host,
 * port, wss and lobbyData, and Awake copies them onto the manager and transport. A minigame server
 * starts a tournament if asked, then quits once nobody is left. The connect and disconnect
 * handlers keep PLAYERS in step with added players and announce joins and leaves in chat. They
 * also notify NetworkManagerEvents listeners and the tournament.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Multiplayer.Lobby.Tournament;

namespace Multiplayer.Lobby
{
    public class LobbyNetworkManager : NetworkManager
    {
        public const string masterserverUrl = "https://gameserver.example:9000";
        /// <summary>
        /// Static, so it outlives scene loads. It gains a connection once that connection has a
        /// player object, and loses it on server disconnect.
        /// </summary>
        public static List<NetworkConnection> PLAYERS { get; private set; } = new List<NetworkConnection>();
        /// <summary>
        /// Taken from GetComponent in Awake and published through REFERENCE.Network.
        /// </summary>
        [field: NonSerialized] public NetworkManager _networkManager { get; private set; }
        /// <summary>
        /// Set by the menu when a lobby is joined. Null means there is no lobby, and LobbyUI then
        /// hides its canvas.
        /// </summary>
        public static JSON.LobbyServer lobbyData = null;
        public static LobbyNetworkManager instance = null;

        [SerializeField] public bool isTournament = false;
        public static DateTime started;
        public static string host = "localhost";
        public static ushort port = 7777;
        public static bool wss = false;
        public static bool ssl = false;
        public static int maxconnections = 10;
        /// <summary>
        /// Only the command-line flag changes this value; OnServerConnect and LobbyUI's info text
        /// both read it.
        /// </summary>
        public static int maxplayers { get; private set; } = 8;
        private static int servertickrate = 30;
        private static string sslCertJson = "./cert.json";
        [SerializeField] private bool isMinigame = true;
        List<NetworkConnection> connectedUsers = new List<NetworkConnection>();
        List<NetworkConnection> connectedPlayers = new List<NetworkConnection>();

        public interface NetworkManagerEvents
        {
            public void OnServerRemovePlayer(NetworkConnection conn);
        }

        public override void Awake()
        {
            base.Awake();
            instance = this;
            // Arguments are applied before anything below reads host, port or the other statics,
            // so flags override values set earlier by menus or defaults.
            ApplyCommandLineArguments();
            // The inspector value, the tournament flag and the lobby data can each switch
            // tournament mode on, but none of them can switch it off.
            isTournament |= lobbyData?.isTournament == true;

            _networkManager = GetComponent<NetworkManager>();

            // The holder is created here when nothing has set it yet, so the assignment below has
            // an object to write into.
            if (REFERENCE.Network == null) { REFERENCE.Network = new REFERENCE._network(); }

            REFERENCE.Network.NetworkManager = _networkManager;

            _networkManager.networkAddress = host;
            _networkManager.serverTickRate = servertickrate;
            _networkManager.maxConnections = maxconnections;

            // Expects a SimpleWebTransport on the same object; without one, the next line throws.
            Mirror.SimpleWeb.SimpleWebTransport transport = GetComponent<Mirror.SimpleWeb.SimpleWebTransport>();
            transport.clientUseWss = wss;
            transport.sslEnabled = ssl;
            transport.port = port;
            transport.sslCertJson = sslCertJson;

            print("LobbyNetworkManager.cs: Awake()");
            print($"TickRate {servertickrate} - MaxConnections {maxconnections} - ClientWSS {wss} - SSL {ssl} - Port {port} - SSL Cert {sslCertJson}");
        }

        public override void Start()
        {
            base.Start();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Each value flag must be followed by its value in the next argument, e.g. LobbyServerPort
        /// followed by 7778 sets port to 7778. The SSL and tournament flags are switches and take
        /// no value. The Parse calls throw on non-numeric values.
        /// </summary>
        void ApplyCommandLineArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            int arg;
            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerHost);
            if (arg != -1)
            {
                host = args[arg + 1];
            }

            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerPort);
            if (arg != -1)
            {
                port = ushort.Parse(args[arg + 1]);
            }

            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerSSL);
            if (arg != -1)
            {
                ssl = true;
            }

            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerMaxConnections);
            if (arg != -1)
            {
                maxconnections = int.Parse(args[arg + 1]);
            }

            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerMaxPlayers);
            if (arg != -1)
            {
                maxplayers = int.Parse(args[arg + 1]);
            }

            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerTickRate);
            if (arg != -1)
            {
                servertickrate = int.Parse(args[arg + 1]);
            }
            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerSslCertJson);
            if (arg != -1)
            {
                sslCertJson = args[arg + 1];
            }
            arg = Array.FindIndex(args, a => a == CommandLineArguments.LobbyTournamentServer);
            if (arg != -1)
            {
                isTournament = true;
            }
        }

        [Client]
        public static GameObject FindPlayerObjectByNetIdOnClient(string netId)
        {
            // Compares netId as text, so callers pass the id's string form. Returns null when no
            // LobbyClient carries that id.
            return GetAllConnectedPlayerGameObjects().Select(x => x.GetComponent<NetworkIdentity>()).Where(x => x.netId.ToString() == netId).FirstOrDefault()?.gameObject;
        }

        public static GameObject[] GetAllConnectedPlayerGameObjects()
        {
            // Returns every LobbyClient in the scene, the local player included, so on a client
            // this counts all synced players.
            return FindObjectsOfType<LobbyClient>().Select(a => a.gameObject).ToArray();
        }

        /// <summary>
        /// Returns null until LobbyServerInitHttpRequest has stored a location, and
        /// CreateLobbyServer then falls back to an empty list. The ping entry has an empty value.
        /// </summary>
        public static JSON.LobbyPriority[] MakeLobbyPriority()
        {
            JSON.Location data = LobbyServerInitHttpRequest.location;
            Debug.Log(data);
            if (data == null)
            {
                return null;
            }
            return new JSON.LobbyPriority[]
            {
                new JSON.LobbyPriority("country", data.country),
                new JSON.LobbyPriority("continentCode", data.continentCode),
                new JSON.LobbyPriority("timezone", data.timezone),
                new JSON.LobbyPriority("ping", "")
            };
        }

        /// <summary>
        /// A reply that parses but carries an error field is sent to OnError, so callers receive
        /// transport and server failures through one callback.
        /// </summary>
        public static void CreateLobbyServer(JSON.LobbyPriority[] priorities, bool isTournament, Action<JSON.LobbyServer> OnCreated, Action<string> OnError)
        {
            if (priorities == null)
            {
                priorities = new JSON.LobbyPriority[] { };
            }

            Debug.Log($"Request url: {masterserverUrl}/lobby/create?priorities=" + JSON.stringify(priorities, true));
            string url = $"{masterserverUrl}/lobby/create?priorities=" + JSON.stringify(priorities, true);
            if (isTournament)
            {
                // Added as a bare query flag with no value.
                url += "&isTournament";
            }

            Networking.Fetch(url,
            res =>
            {
                Debug.Log(res);
                JSON.LobbyServer data = JSON.parse<JSON.LobbyServer>(res);
                if (!string.IsNullOrEmpty(data.error))
                {
                    OnError.Invoke(data.error);
                    return;
                }
                OnCreated.Invoke(data);
            },
            OnError);
        }

        public static void GetLobbyServer(string code, Action<JSON.LobbyServer> OnFetched, Action<string> OnError)
        {
            // Uses the same error routing as CreateLobbyServer: a reply carrying error goes to
            // OnError instead of OnFetched.
            Networking.Fetch($"{masterserverUrl}/lobby/get?code=" + code,
            res =>
            {
                Debug.Log(res);

                JSON.LobbyServer data = JSON.parse<JSON.LobbyServer>(res);
                if (!string.IsNullOrEmpty(data.error))
                {
                    OnError.Invoke(data.error);
                    return;
                }

                OnFetched.Invoke(data);
            },
            OnError);
        }

        /* /lobby/ingame?code=XXXXXX&state=[boolean]| Updates the ingame status of a lobby. The server needs to
set state as true if the game has started and false when it ends so the master server knows when to recycle the lobby and pair new players */
        public static void SetLobbyIngame(string code, string state)
        {
            // Clients return at once, so only a running server reports the lobby state.
            if (!NetworkServer.active) { return; }
            Debug.Log($"{masterserverUrl}/lobby/ingame?code=" + code + "&state=" + state);
            Networking.Fetch($"{masterserverUrl}/lobby/ingame?code=" + code + "&state=" + state,
            (res) =>
            {
                Debug.Log(res);
            }, (err) =>
            {
                Debug.LogError(err);
            });
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            Debug.Log("on client start");
        }

        public override async void OnStartServer()
        {
            base.OnStartServer();
            Debug.Log("Start");
            // Managers that are not minigame servers skip both the tournament setup and the idle
            // shutdown.
            if (!isMinigame) { return; }
            if (isTournament)
            {
                // The idle timer below starts only after the tournament lobby has been created.
                await LobbyTournament.NewTournamentLobby();
                Debug.Log("Starting Tournament Server...");
            }

            // After a wait of 60, this checks on an interval of 60. The server quits when either
            // PLAYERS or the connection list is empty, so a single connection that never got a
            // player still leads to a quit.
            HelperFunction.Wait(60, () =>
            {
                HelperFunction.Interval(60, () =>
                {
                    Debug.Log($"Checking for auto close server with ({PLAYERS.Count.ToString()}, {NetworkServer.connections.Count.ToString()})  active players");
                    if (PLAYERS.Count == 0 || NetworkServer.connections.Count == 0)
                    {
                        Debug.Log("Quitting");
                        // lobbyData is null on a server started without a lobby, and the
                        // dereference then throws. The catch lets the quit go ahead anyway.
                        try
                        {
                            SetLobbyIngame(lobbyData.code, "false");
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                        // Quits after a wait of 3 rather than at once, which leaves time for the
                        // request above to be sent.
                        HelperFunction.Wait(3, () =>
                        {
                            Application.Quit();
                        });
                    }
                });
            });
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            Debug.Log("Stop");
        }

        /// <summary>
        /// Does not call the base method. When a scene is still loading, readying and player
        /// creation are left to the scene-change handling.
        /// </summary>
        public override void OnClientConnect(NetworkConnection conn)
        {
            if (!clientLoadedScene)
            {
                if (!NetworkClient.ready) NetworkClient.Ready();
                if (autoCreatePlayer)
                {
                    NetworkClient.AddPlayer();
                }
            }
            Debug.Log("new Player " + conn.connectionId);
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            base.OnServerConnect(conn);
            string s = SceneManager.GetActiveScene().name;
            if (isMinigame)
            {
                // Minigame servers accept newcomers only in the Lobby or LobbyRunning scene. The
                // player-count check below still runs after this disconnect.
                if (s != "Lobby" && s != "LobbyRunning")
                {
                    conn.Disconnect();
                    Debug.LogWarning("User tried to connect mid game");
                }
            }

            // Uses strict greater-than on the whole connection count: with the default of 8, a
            // ninth counted connection is turned away.
            if (NetworkServer.connections.Count > maxplayers)
            {
                conn.Disconnect();
                Debug.LogWarning("User tried to connect into full lobby");
            }
        }

        public override void OnServerAddPlayer(NetworkConnection conn)
        {
            // Names the object after its connection, e.g. "Player 5" for connection 5.
            GameObject player = Instantiate(playerPrefab);
            player.name = string.Format("Player {0}", conn.connectionId);
            NetworkServer.AddPlayerForConnection(conn, player);
            // The connection is added only after its player object exists, so PLAYERS tracks
            // connections that have players.
            PLAYERS.Add(conn);
            // The name is read after a wait of 3, so it is whatever the LobbyClient holds by then.
            // An empty or absent name produces "Player joined".
            HelperFunction.Wait(3, () =>
            {
                string name = conn.identity?.gameObject?.GetComponent<LobbyClient>()?.playerName;
                name = string.IsNullOrEmpty(name) ? "Player" : name;
                LobbyChat.instance.ServerMessage(name + " joined");
            });
        }

        public override async void OnServerDisconnect(NetworkConnection conn)
        {
            // Read before the base call, which destroys the player object and the name with it.
            string name = conn.identity?.gameObject?.GetComponent<LobbyClient>()?.playerName;
            base.OnServerDisconnect(conn);
            Debug.Log("Player left " + conn.connectionId);
            Debug.Log("PLAYER LEFT");
            PLAYERS.Remove(conn);

            // Call NetworkManagerEvents method from all components of NetworkManager game object
            HelperFunction.InvokeInterfaceMethod<NetworkManagerEvents>(obj => obj.OnServerRemovePlayer(conn));

            name = string.IsNullOrEmpty(name) ? "Player" : name;
            LobbyChat.instance.ServerMessage(name + " left");
            // Any tournament error is swallowed, so a player leaving never throws out of this
            // handler.
            try
            {
                // Check if tournament currently running and remove player
                await LobbyTournament.PlayerLeft(conn.connectionId.ToString());
            }
            catch (Exception) { }
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            Debug.Log("DISCONNECT");
            // Both sides use ?., so a null on either side also counts as a mismatch and sends the
            // user back to the main menu.
            if (NetworkClient.connection?.connectionId != conn?.connectionId)
            {
                REFERENCE.UI.GameInformation.Display("Couldnt connect to server", 4, Enumerators.TextAnimationType.FLOATING);
                HelperFunction.Wait(3, () =>
                {
                    SceneManager.LoadScene("MainMenu");
                });
            }
        }

        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            Debug.Log("client scene change");
            base.OnClientSceneChanged(conn);
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            Debug.Log($"Server has changed scene to: {sceneName}");
            base.OnServerSceneChanged(sceneName);
        }

        public override void OnClientError(Exception exception)
        {
            base.OnClientError(exception);
            Debug.Log("CLIENT ERROR");
            REFERENCE.UI.GameInformation.Display("client error", 4, Enumerators.TextAnimationType.FLOATING);
            // Shuts the client down first; the scene returns to MainMenu after a wait of 1.
            Mirror.NetworkClient.Shutdown();
            HelperFunction.Wait(1, () =>
            {
                SceneManager.LoadScene("MainMenu");
            });
        }

        public override void OnServerError(NetworkConnection conn, Exception exception)
        {
            base.OnServerError(conn, exception);
            Debug.Log(conn.connectionId + " " + exception?.ToString());
        }

        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            // Delete is async void and is not awaited here; errors inside it are caught and
            // logged.
            Delete();
        }

        async void Delete()
        {
            try
            {
                // Check if tournament currently running and delete tournament
                await LobbyTournament.DeleteTournamentLobby();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
    }
}
