/*
 * Opens and closes a pause menu with the P key unless the lobby chat is open. It also offers
 * actions to leave for the main menu or to reload the local player's character model. While the
 * menu is visible, the cursor is unlocked every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

public class EscapeMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject CanvasGameObject;

    bool open = false;
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (Multiplayer.Lobby.LobbyChat.chatOpen)
                return;

            toggleCanvas();
        }

        if (CanvasGameObject.activeSelf)
        {
            HelperFunction.LockCurser(false);
        }
    }

    

    void toggleCanvas()
    {
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            CanvasGameObject.SetActive(false);
            open = false;
            return;
        }
        // Uses the state before the flip: closing relocks the cursor and opening frees it. In the
        // MainMenu scene the menu is only ever closed.
        Cursor.lockState = open ? CursorLockMode.Locked : CursorLockMode.None;
        CanvasGameObject.SetActive(!open);
        open = !open;
    }

    public void ReturnToMainMenu()
    {
        var networkManager = REFERENCE.Network.NetworkManager;

        // Stops whichever of the host, client and server roles are running before the main menu
        // loads.
        if (NetworkClient.isHostClient)
        {
            networkManager.StopHost();
        }
        if (NetworkClient.isConnected)
        {
            networkManager.StopClient();
        }
        if (NetworkServer.active)
        {
            networkManager.StopServer();
        }

        toggleCanvas();

        SceneManager.LoadScene("MainMenu");
    }
    
    public void ReimportCharacter()
    {
        var localPlayer = NetworkClient.localPlayer;

        if(localPlayer == null)
        {
            return;
        }

        var lobbyClient = localPlayer.GetComponent<Multiplayer.Lobby.LobbyClient>();

        if (lobbyClient == null)
            return;

        var currentModel = lobbyClient.CharacterDataLight;

        // Clears the model, then restores the same data one second later so the model is loaded
        // again.
        lobbyClient.ChangeModel(null);

        HelperFunction.Wait(1f, () =>
        {
            lobbyClient.ChangeModel(currentModel);
        });
        
        
    }
}
