/*
 * On Windows and Linux players, starts a Mirror server in Start unless AutoStart is off or a
 * server is already running. It then logs the server's ws or wss address, taken from the
 * SimpleWebTransport settings. On other platforms it connects the client.
 */
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;

public class StartServerClient : MonoBehaviour
{
    /// <summary>
    /// Platforms that act as dedicated servers; AutoSceneServerStart reads the same list to decide
    /// whether to switch scenes.
    /// </summary>
    public static RuntimePlatform[] AutoServerStartList = new RuntimePlatform[]
    {
        RuntimePlatform.WindowsPlayer,
        RuntimePlatform.LinuxPlayer
    };

    public bool AutoStart = true;

    private void Awake()
    {
    }

    private void Start()
    {
        if (AutoStart == false)
        {
            return;
        }

        NetworkManager NetworkManager = REFERENCE.Network.NetworkManager;
        SimpleWebTransport transport = NetworkManager.GetComponent<SimpleWebTransport>();

        string prefix = transport.sslEnabled ? "wss://" : "ws://";
        if (NetworkServer.active)
        {
            return;
        }

        foreach (RuntimePlatform os in AutoServerStartList)
        {
            if (Application.platform == os)
            {
                Debug.Log("Starting server");
                NetworkManager.StartServer();
                Debug.Log($"Started server at {prefix}{NetworkManager.networkAddress}:{transport.port}");
                return;
            }
        }
        NetworkManager.StartClient();
    }
}
