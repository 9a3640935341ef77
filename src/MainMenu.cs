/*
 * Drives the main menu: creating a lobby, joining one by code, the lobby list and direct scene
 * switches, each of which first requires at least one loaded character. A successful lobby lookup
 * copies the server's host, port, secure-socket flag, start time and data into static
 * LobbyNetworkManager fields before the Lobby scene loads. Errors are shown for ten seconds
 * through GameInformation. Start resets the static spawn point and minigame tag values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using TriLibCore;
using Multiplayer.Lobby;
using static JSON;

public class MainMenu : MonoBehaviour
{
    public static MainMenu instance;
    [SerializeField] GameObject MainSceneCanvasGameObject;
    [SerializeField] GameObject LobbySceneCanvasGameObject;

    [SerializeField] GameObject LobbyListCanvasGameObject;
    [SerializeField] GameObject LobbyListParent;
    [SerializeField] GameObject LobbyListRowPrefab;
    [SerializeField] InputField LobbyCode;

    [SerializeField] Toggle isTournamentToggle;

    public void SwitchToMultiplayerTest()
    {
        Debug.Log(REFERENCE.Characters);

        // Loads the test scene only when characters exist; otherwise it shows a message for ten
        // seconds.
        if (REFERENCE.Characters.MyCharacters.Length != 0)
        {
            REFERENCE.UI.GameInformation.Reset();
            SceneManager.LoadScene("MultiplayerTest");
        }
        else
        {
            Debug.Log("no polypeers found");
            REFERENCE.UI.GameInformation.Display("No Polypeers found", 10, 16);
            return;
        }
            
    }


    /// <summary>
    /// Returns whether any characters are loaded and shows the error message when there are none,
    /// so callers only need to return on false.
    /// </summary>
    bool HasPolypeers()
    {
        Debug.Log(REFERENCE.Characters.MyCharacters);

        if (REFERENCE.Characters.MyCharacters.Length != 0)
        {
            return true;
        }

        REFERENCE.UI.GameInformation.Display("No Polypeers found", 10, 16);
        return false;
    }

    public void SwitchToLobbyAndCreate()
    {
        if(!HasPolypeers())
            return;

        // Asks for a new lobby server with a priority and the tournament toggle; on success it
        // waits one second before resetting the message and loading Lobby.
        LobbyNetworkManager.CreateLobbyServer(LobbyNetworkManager.MakeLobbyPriority(), isTournamentToggle.isOn, (lobby) => {
            


            Debug.Log(JSON.stringify(lobby));
            LobbyNetworkManager.host = lobby.host;
            LobbyNetworkManager.port = lobby.port;
            LobbyNetworkManager.wss = lobby.useWss;
            LobbyNetworkManager.started = DateTime.Parse(lobby.started);
            LobbyNetworkManager.lobbyData = lobby;
            HelperFunction.Wait(1f, () =>
            {
                REFERENCE.UI.GameInformation.Reset();
                SceneManager.LoadScene("Lobby");
            });
            
        }, (error) =>
        {
            Debug.Log(error);
            REFERENCE.UI.GameInformation.Display(error, 10, 16);
        });
    }

    public void SwitchToLobbyAndJoin()
    {
        if (!HasPolypeers())
            return;

        // When the page URL contains localhost, skips the lookup and connects to a local server on
        // port 7777 without secure sockets, using fixed lobby data parsed from the embedded JSON.
        if (Application.absoluteURL.IndexOf("localhost") >= 0)
        {
            Debug.LogWarning("Connection to localhost unity server");
            LobbyNetworkManager.host = "localhost";
            LobbyNetworkManager.port = 7777;
            LobbyNetworkManager.wss = false;
            REFERENCE.UI.GameInformation.Reset();
            LobbyNetworkManager.lobbyData = JSON.parse<LobbyServer>("{\"pid\":626980,\"port\":4500,\"host\":\"gameserver.lobbyhost.example\",\"useWss\":true,\"started\":\"2022-03-03T18:05:30.429Z\",\"code\":\"ACCAJ\",\"private\":false}");
            SceneManager.LoadScene("Lobby");
        }
        else
        {
            // Otherwise looks up the lobby by the code typed into LobbyCode and loads Lobby right
            // away on success, with no delay.
            LobbyNetworkManager.GetLobbyServer(LobbyCode.text, (lobby) =>
            {
                LobbyNetworkManager.host = lobby.host;
                LobbyNetworkManager.port = lobby.port;
                LobbyNetworkManager.wss = lobby.useWss;
                LobbyNetworkManager.started = DateTime.Parse(lobby.started);
                LobbyNetworkManager.lobbyData = lobby;
                
                REFERENCE.UI.GameInformation.Reset();
                SceneManager.LoadScene("Lobby");

            }, (error) =>
            {
                Debug.Log(error);
                REFERENCE.UI.GameInformation.Display(error, 10, 16);
            });
        }
        

    }

    private void Awake()
    {
    }

    private void Start()
    {
        instance = this;
        Cursor.lockState = CursorLockMode.None;

        LobbySceneCanvasGameObject.SetActive(true);
        // Static values persist across scene loads, so returning here clears the chosen spawn
        // point to -1 and clears the minigame tags.
        Multiplayer.Lobby.LobbyClient.staticSelectedSpawnPoint = -1;
        Multiplayer.Minigames.PlayersReadyForMinigameStart.TagToDeleteAfterDestroyStatic = "";
        Multiplayer.Minigames.PlayersReadyForMinigameStart.TagToDeleteStatic = "";
    }

    void DisableAllCanvas()
    {
        MainSceneCanvasGameObject.SetActive(false);
        LobbySceneCanvasGameObject.SetActive(false);
        
        

    }

    public void ToggleLobbyListCanvas()
    {
        // Opening rebuilds the list; closing only hides it.
        var currentToggle = LobbyListCanvasGameObject.activeSelf;
        
        LobbyListCanvasGameObject.SetActive(!currentToggle);

        if (!LobbyListCanvasGameObject.activeSelf)
        {
            return;
        }

        foreach (Transform child in LobbyListParent.transform)
        {
            // Rows whose tag contains HelperObject are kept; every other child is destroyed.
            if (!child.gameObject.tag.Contains("HelperObject"))
            {
                Destroy(child.gameObject);
            }
        }

        Debug.Log(JSON.stringify(LobbyServerInitHttpRequest.serverList));

        foreach(var server in LobbyServerInitHttpRequest.serverList.servers) {
            foreach(var lobby in server.current.activeLobbies) {
                // Lobbies whose code is in the server's ingame list are left out; each remaining
                // lobby gets a row with its code and the server's location.
                if (!server.ingame.Contains(lobby.code))
                {
                    var go = Instantiate(LobbyListRowPrefab, LobbyListParent.transform);
                    var script = go.GetComponent<LobbyListRow>();

                    script.SetData(lobby.code, server.server.location);
                }
            }
        }

    }


    public void SwitchToTorreRaMarketplace()
    {
        if (!HasPolypeers())
            return;

        // Uses a fixed host, port 7575 and secure sockets, with fixed lobby data whose code is
        // empty, then loads the TorreRaMarketplace scene.
        LobbyNetworkManager.host = "server-eu.lobbyhost.example";
        LobbyNetworkManager.port = 7575;
        LobbyNetworkManager.wss = true;
        REFERENCE.UI.GameInformation.Reset();
        LobbyNetworkManager.lobbyData = JSON.parse<LobbyServer>(
            "{\"pid\":626980,\"port\":4500,\"host\":\"gameserver.lobbyhost.example\",\"useWss\":true,\"started\":\"2022-03-03T18:05:30.429Z\",\"code\":\"\",\"private\":false}");

        SceneManager.LoadScene("TorreRaMarketplace");
    }
}
