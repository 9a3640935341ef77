// Stand-in for Mirror in one process, with no transport: the server and the one local client live
// here. StartClient starts a server here first when none runs (host mode), so the lobby server that
// the master server would start runs in the client's process. Commands and RPCs are plain calls;
// SyncVar hooks are called with (old, new) once a frame when a field's value has changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute
    {
    }

    /// <summary>
    /// A plain List here, with no change callbacks or syncing, unlike Mirror's SyncList, which
    /// reports its changes.
    /// </summary>
    public class SyncList<T> : List<T>
    {
    }

    public class NetworkConnection
    {
        public int connectionId { get; internal set; }
        public NetworkIdentity identity { get; internal set; }

        public void Disconnect() => NetworkServer.Disconnect(this);
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal uint id;
        [NonSerialized] internal NetworkConnection owner;

        public uint netId => id;
        public NetworkConnection connectionToClient => owner;
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        private static readonly Dictionary<Type, FieldInfo[]> hookedFields = new Dictionary<Type, FieldInfo[]>();
        [NonSerialized] private Dictionary<FieldInfo, object> lastValues;

        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        /// <summary>
        /// True whenever a server runs, even for an object never spawned, unlike Mirror, where
        /// isServer depends on this object's identity being spawned on an active server.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => NetworkClient.localPlayer != null && NetworkClient.localPlayer == netIdentity;
        public NetworkConnection connectionToClient => netIdentity?.connectionToClient;
        public uint netId => netIdentity.netId;

        internal void CheckSyncVars()
        {
            Type type = GetType();
            if (!hookedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                var found = new List<FieldInfo>();
                for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                {
                    found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !string.IsNullOrEmpty(f.GetCustomAttribute<SyncVarAttribute>()?.hook)));
                }
                hookedFields[type] = fields = found.ToArray();
            }
            if (lastValues == null)
            {
                lastValues = fields.ToDictionary(f => f, f => f.GetValue(this));
                return;
            }
            foreach (FieldInfo field in fields)
            {
                object old = lastValues[field];
                object now = field.GetValue(this);
                if (!Equals(old, now))
                {
                    lastValues[field] = now;
                    Engine.Message(this, field.GetCustomAttribute<SyncVarAttribute>().hook, old, now);
                }
            }
        }
    }

    public class NetworkTransform : NetworkBehaviour
    {
    }

    public static class NetworkServer
    {
        private static uint nextNetId = 1;

        /// <summary>Scene objects with a NetworkIdentity stay inactive until a server runs (but for the manager's own).</summary>
        internal static void SceneBuilt(List<GameObject> built)
        {
            foreach (NetworkIdentity identity in built.Where(g => !g.prefab).SelectMany(g => g.GetComponentsInChildren<NetworkIdentity>()))
            {
                if (active)
                {
                    identity.id = nextNetId++;
                    continue;
                }
                if (identity.GetComponent<NetworkManager>() == null)
                {
                    identity.gameObject.SetActive(false);
                }
                waitingSceneObjects.Add(identity);
            }
        }

        internal static void CheckSyncVars()
        {
            foreach (NetworkBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<NetworkBehaviour>())
            {
                behaviour.CheckSyncVars();
            }
        }

        private static readonly List<NetworkIdentity> waitingSceneObjects = new List<NetworkIdentity>();

        public static bool active { get; private set; }
        public static Dictionary<int, NetworkConnection> connections { get; } = new Dictionary<int, NetworkConnection>();

        internal static void Start()
        {
            active = true;
            foreach (NetworkIdentity identity in waitingSceneObjects.Where(i => i != null))
            {
                identity.id = nextNetId++;
                identity.gameObject.SetActive(true);
            }
            waitingSceneObjects.Clear();
        }

        internal static void Reset()
        {
            Stop();
            waitingSceneObjects.Clear();
            NetworkClient.Shutdown();
            NetworkManager.Forget();
        }

        internal static void Stop()
        {
            active = false;
            connections.Clear();
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            // There is no check that a server is active here, unlike Mirror, which logs an error
            // and spawns nothing without one; an identity that already has an id keeps it.
            if (identity.id == 0)
            {
                identity.id = nextNetId++;
            }
        }

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            // This always succeeds and overwrites any player the connection already has, unlike
            // Mirror, which refuses with false when the connection has a player.
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.owner = conn;
            conn.identity = identity;
            Spawn(player);
            if (NetworkClient.connection == conn)
            {
                NetworkClient.localPlayer = identity;
            }
            return true;
        }

        /// <summary>
        /// keepAuthority is ignored here and the old player object keeps conn as its owner, unlike
        /// Mirror, which takes authority away from the old object unless keepAuthority is true.
        /// </summary>
        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, bool keepAuthority) => AddPlayerForConnection(conn, player);

        internal static void Disconnect(NetworkConnection conn)
        {
            if (!connections.Remove(conn.connectionId))
            {
                return;
            }
            NetworkManager.singleton?.OnServerDisconnect(conn);
            if (NetworkClient.connection == conn)
            {
                NetworkClient.Lost(conn);
            }
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected => connection != null;
        public static bool isHostClient => active && NetworkServer.active;
        public static bool ready { get; private set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static NetworkConnection connection { get; internal set; }

        public static void Ready() => ready = true;

        public static void AddPlayer()
        {
            // There is no ready check here, unlike Mirror, which refuses to add a player until the
            // client is ready; with no server running nothing happens.
            if (connection != null && NetworkServer.active)
            {
                NetworkManager.singleton.OnServerAddPlayer(connection);
            }
        }

        public static void Shutdown()
        {
            active = false;
            ready = false;
            connection = null;
            localPlayer = null;
        }

        /// <summary>The connection went away without the client asking: it learns of it after the fact.</summary>
        internal static void Lost(NetworkConnection conn)
        {
            connection = null;
            NetworkManager.singleton?.OnClientDisconnect(conn);
            Shutdown();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        private static int nextConnectionId;

        public static NetworkManager singleton { get; private set; }

        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public string networkAddress = "localhost";
        public int serverTickRate = 30;
        public int maxConnections = 100;
        public bool clientLoadedScene { get; private set; }

        /// <summary>One manager lives across scenes; an idle one left from before gives way to the scene's new one.</summary>
        public virtual void Awake()
        {
            if (singleton != null && singleton != this)
            {
                if (NetworkServer.active || NetworkClient.active)
                {
                    Destroy(gameObject);
                    return;
                }
                Destroy(singleton.gameObject);
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public virtual void Start()
        {
        }

        internal static void Forget() => singleton = null;

        public void StartServer()
        {
            if (NetworkServer.active)
            {
                return;
            }
            NetworkServer.Start();
            OnStartServer();
        }

        public void StartClient()
        {
            if (!NetworkServer.active)
            {
                StartServer();
            }
            NetworkClient.active = true;
            OnStartClient();
            var conn = new NetworkConnection { connectionId = nextConnectionId++ };
            NetworkServer.connections[conn.connectionId] = conn;
            NetworkClient.connection = conn;
            OnServerConnect(conn);
            if (NetworkClient.connection == conn)
            {
                OnClientConnect(conn);
            }
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            NetworkConnection conn = NetworkClient.connection;
            if (conn != null)
            {
                OnClientDisconnect(conn);
                if (NetworkServer.connections.Remove(conn.connectionId))
                {
                    OnServerDisconnect(conn);
                }
            }
            NetworkClient.Shutdown();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            foreach (NetworkConnection conn in NetworkServer.connections.Values.ToList())
            {
                NetworkServer.Disconnect(conn);
            }
            NetworkServer.Stop();
            OnStopServer();
        }

        public void ServerChangeScene(string newSceneName)
        {
            NetworkConnection conn = NetworkClient.connection;
            Engine.RequestScene(newSceneName);
            Engine.SceneLoaded(() =>
            {
                OnServerSceneChanged(newSceneName);
                if (conn != null)
                {
                    clientLoadedScene = true;
                    OnClientSceneChanged(conn);
                }
            });
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            // The player is placed at the prefab's own position and named from the connection id
            // alone, unlike Mirror's default, which uses a registered start position when there is
            // one and names the player after the prefab.
            GameObject player = Instantiate(playerPrefab);
            player.name = "Player " + conn.connectionId;
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        /// <summary>The connection's player object goes with it.</summary>
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.identity != null)
            {
                Destroy(conn.identity.gameObject);
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            if (!NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
        }

        public virtual void OnServerSceneChanged(string sceneName)
        {
        }

        public virtual void OnClientError(Exception exception)
        {
        }

        public virtual void OnServerError(NetworkConnection conn, Exception exception)
        {
        }

        public virtual void OnApplicationQuit()
        {
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : MonoBehaviour
    {
        public bool clientUseWss;
        public bool sslEnabled;
        public ushort port = 7778;
        public string sslCertJson = "./cert.json";
    }
}
