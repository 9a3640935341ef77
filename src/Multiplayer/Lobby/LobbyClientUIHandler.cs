/*
 * Drives the labels above a lobby player: name, ready state and tournament status. Each label is
 * shown or hidden by switching its GameObject on or off.
 */
using UnityEngine;
using Mirror;
using UnityEngine.UI;

namespace Multiplayer.Lobby
{
    public class LobbyClientUIHandler : NetworkBehaviour
    {
        [SerializeField] private GameObject canvas;
        [SerializeField] private Text playerName;
        [SerializeField] private Text playerReadyUp;
        [SerializeField] private Text playerTournamentStatus;

        void Start()
        {
            // Every handler starts in the not-ready state until setPlayerReady is called again.
            setPlayerReady(false);
        }

        public void setPlayerName(string n)
        {
            playerName.text = n.ToUpper();
        }
        public void showPlayerName(bool show)
        {
            playerName.gameObject.SetActive(show);
        }
        public void showPlayerReadyUp(bool show)
        {
            playerReadyUp.gameObject.SetActive(show);
        }
        /// <summary>
        /// setPlayerText shares this ready label, so a later setPlayerReady call overwrites any
        /// custom text and colour placed there.
        /// </summary>
        public void setPlayerReady(bool r)
        {
            if (r)
            {
                playerReadyUp.color = new Color(0, 0.943f, 0.030f, 255);
                playerReadyUp.text = "READY";
            }
            else
            {
                playerReadyUp.color = new Color(0.972f, 0.139f, 0, 255);
                playerReadyUp.text = "NOT READY";
            }
        }

        /// <summary>
        /// Unlike setPlayerName and setTournamentStatus, this method writes the text without
        /// upper-casing it.
        /// </summary>
        public void setPlayerText(string text, Color color)
        {
            playerReadyUp.text = text;
            playerReadyUp.color = color;
        }

        public void setTournamentStatus(string text, Color color)
        {
            playerTournamentStatus.text = text.ToUpper();
            playerTournamentStatus.color = color;
        }

        public void SetActiveTournamentStatus(bool a) => playerTournamentStatus.gameObject.SetActive(a);
    }
}
