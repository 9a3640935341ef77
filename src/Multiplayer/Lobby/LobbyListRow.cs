/*
 * Fills one row of the lobby browser with a lobby code and its region. The row's join button looks
 * that code up on the master server and then enters the lobby.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Multiplayer.Lobby
{
    public class LobbyListRow : MonoBehaviour
    {
        [SerializeField] private Text code;
        [SerializeField] private Text region;
        [SerializeField] private Button joinButton;

        public void SetData(string code, JSON.Location region)
        {
            this.code.text = code;
            // Shows the country, then the continent, upper-cased, e.g. "DE - EU".
            this.region.text = region.country.ToUpper() + " - " + region.continentCode.ToUpper();
            joinButton.onClick.AddListener(() =>
            {
                LobbyNetworkManager.GetLobbyServer(
                    code,
                    (lobby) =>
                    {
                        Debug.Log(JSON.stringify(lobby));
                        // These statics are set before the scene load, so a LobbyNetworkManager
                        // that wakes afterwards applies them to its address and transport.
                        LobbyNetworkManager.host = lobby.host;
                        LobbyNetworkManager.port = lobby.port;
                        LobbyNetworkManager.wss = lobby.useWss;
                        // DateTime.Parse throws on an unparsable started value, which stops the
                        // rest of this callback.
                        LobbyNetworkManager.started = DateTime.Parse(lobby.started);
                        LobbyNetworkManager.lobbyData = lobby;

                        REFERENCE.UI.GameInformation.Reset();
                        MainMenu.instance.ToggleLobbyListCanvas();
                        UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby");
                    },
                    (error) =>
                    {
                        Debug.Log(error);
                        REFERENCE.UI.GameInformation.Display(error, 10, Enumerators.TextAnimationType.FLOATING);
                    }
                );
            });
        }
    }
}
