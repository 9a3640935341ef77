/*
 * Runs the actions that other code queued on a static delegate once, shortly after this object
 * starts. On a server, it also tells the master server that the lobby is no longer in game.
 */
using Multiplayer;
using UnityEngine;
using Mirror;
using System;

namespace Multiplayer.Lobby
{
    public class LobbyOnReturnCodeExecution : MonoBehaviour
    {
        public static Action OnReturnCodeExecution = () => { };
        private void Start()
        {
            // The appended handler empties the static, so queued actions run once. Handlers added
            // after this point, but before the wait ends, are discarded by that reset.
            OnReturnCodeExecution += () =>
            {
                OnReturnCodeExecution = () => { };
            };
            // Passes the delegate as it stands now, including the resetting handler added above.
            HelperFunction.Wait(1, OnReturnCodeExecution);

            HelperFunction.Wait(2, () =>
            {
                if (NetworkServer.active)
                {
                    setLobbyNotIngame();
                }
            });
        }

        [Server]
        void setLobbyNotIngame()
        {
            try
            {
                string code = LobbyNetworkManager.lobbyData?.code;
                // A lobby without a code is skipped rather than reported.
                if (string.IsNullOrEmpty(code))
                    return;
                LobbyNetworkManager.SetLobbyIngame(code, "false");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
        }
    }
}
