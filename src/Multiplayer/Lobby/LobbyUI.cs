/*
 * Shows the lobby code and server info while a lobby is known, and copies the code to the
 * clipboard once. Character choice, ready-up and name changes are forwarded to the local
 * LobbyClient. Update polls LobbyNetworkManager.lobbyData every frame to show or hide the canvas
 * and refresh the text.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine.EventSystems;
using Mirror;
using Multiplayer.Lobby;

namespace Multiplayer.Lobby
{
    public class LobbyUI : MonoBehaviour
    {
        [SerializeField] private GameObject canvas;
        [SerializeField] private Text lobbyCode;
        [SerializeField] private Text lobbyInfo;
        [SerializeField] private InputField nameInput;
        bool lobbyRunning = false;
        bool codeCopied = false;

        void Start()
        {
            canvas.SetActive(false);
        }

        void Update()
        {
            // Called every frame, which keeps the cursor unlocked while this object is active.
            HelperFunction.LockCurser(false);
            JSON.LobbyServer lobbyData = LobbyNetworkManager.lobbyData;
            // Null lobby data hides the canvas and skips the rest of the frame.
            lobbyRunning = lobbyData != null;
            if (lobbyRunning == false)
            {
                canvas.SetActive(false);
                return;
            }


            if (lobbyRunning == true)
            {
                canvas.SetActive(true);
            }

            // Copied once per LobbyUI instance, on the first frame that lobby data is present.
            if (!this.codeCopied)
            {
                Clipboard.instance.WriteClipboard(lobbyData.code);
                this.codeCopied = true;
            }
            lobbyCode.text = lobbyData.code;
            setText(lobbyData);
        }

        public void OnButtonClick()
        {
            // The callback runs when a character image is chosen. It needs a local player with a
            // LobbyClient, otherwise it throws.
            REFERENCE.UI.CharacterDisplay.Display(true, (obj) =>
            {
                LobbyClient c = NetworkClient.localPlayer.gameObject.GetComponent<LobbyClient>();
                CharacterData._CharacterDataLight data = new CharacterData._CharacterDataLight(obj.GetComponent<ImageCharacterData>().characterData);
                // The choice is stored globally as well as sent to the player, and then the picker
                // is closed.
                CharacterData.currentSelectedCharacter = data;
                c.ChangeModel(data);
                REFERENCE.UI.CharacterDisplay.Display(false);
            });
        }

        public void ReadyUp()
        {
            try
            {
                // When there is no local player yet, this fails and the error is only logged.
                NetworkClient.localPlayer.gameObject.GetComponent<LobbyClient>().readyUpPlayer();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void NameChange()
        {
            string name = nameInput.text;
            Debug.Log(name);
            // Blank input falls back to "Player". There is no length limit here, but
            // SetLobbyClientName ignores a saved name over 15 characters on the next WebGL load.
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                name = "Player";
            }
            try
            {
                NetworkClient.localPlayer.gameObject.GetComponent<LobbyClient>().changePlayerName(name);
                // The static name and local storage are updated only if the change call above did
                // not throw.
                LobbyClient.playerNameStatic = name;
                ExternStaticFunctions.WebGLMethod(() =>
                {
                    ExternStaticFunctions.SaveToLocalStorage(LocalStorageKeys.LobbyClientPlayerName, name);
                });
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        void setText(JSON.LobbyServer lobbyData)
        {
            string text = "";

            if (lobbyData != null)
            {
                JSON.Location region = lobbyData.location;
                // Produces e.g. "Server: EU - DE (Berlin), Players 3/8"; the city part is left out
                // when it is empty.
                text += "Server: " + region.continentCode + " - " + region.country;

                if (!string.IsNullOrEmpty(region.city))
                {
                    text += " (" + region.city + ")";
                }

                // The player count is the number of LobbyClient objects in the scene, measured
                // against the server's maxplayers setting.
                text += string.Format(", Players {0}/{1}", LobbyNetworkManager.GetAllConnectedPlayerGameObjects().Length, LobbyNetworkManager.maxplayers);
                lobbyInfo.text = text;
            }
        }
    }
}
