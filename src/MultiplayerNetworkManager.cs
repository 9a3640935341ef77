/*
 * Extends Mirror's NetworkManager to publish itself through REFERENCE on Awake. It also logs
 * server start and stop, client start, and client connects and disconnects with their connection
 * id, each after the base behaviour runs.
 */
using Mirror;
using UnityEngine;


public class MultiplayerNetworkManager : NetworkManager
{
    public NetworkManager _networkManager { get;private set;} 
    public override void Awake()
    {
        base.Awake();
        // Stores the first NetworkManager component on this GameObject so other code can reach it
        // through REFERENCE.Network.
        this._networkManager = GetComponent<NetworkManager>();
        REFERENCE.Network.NetworkManager = this._networkManager;

        Debug.Log("ABSOLUTE URL: " + Application.absoluteURL);

    }
    public override void Start()
    {
        base.Start();

    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        Debug.Log("on client start");

    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.Log("Start");
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        Debug.Log("Stop");
    }
    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        Debug.Log("new Player " + conn.connectionId);
    }
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        Debug.Log("Player left " + conn.connectionId);
    }

}
