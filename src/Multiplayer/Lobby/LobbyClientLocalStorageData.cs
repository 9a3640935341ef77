/*
 * On WebGL builds, asks browser local storage for the saved lobby player name through a named
 * callback on this object, and copies a valid name into LobbyClient.playerNameStatic.
 */
using UnityEngine;

namespace Multiplayer.Lobby
{
    public class LobbyClientLocalStorageData : MonoBehaviour
    {
        private void Start()
        {
            ExternStaticFunctions.WebGLMethod(() =>
            {
                ExternStaticFunctions.GetFromLocalStorage(LocalStorageKeys.LobbyClientPlayerName, gameObject.name, nameof(SetLobbyClientName));
            });
        }

        public void SetLobbyClientName(string n)
        {
            // Blank names and names over 15 characters are ignored, so the current static name
            // stays unchanged.
            if (string.IsNullOrEmpty(n) || string.IsNullOrWhiteSpace(n) || n.Length > 15)
            {
                return;
            }
            LobbyClient.playerNameStatic = n;
        }
    }
}
