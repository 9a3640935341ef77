/*
 * Deactivates the child camera on player objects not owned by this client, leaving only the local
 * player's camera.
 */
using UnityEngine;
using Mirror;

namespace Multiplayer {
    public class DisableCameraOnNonLocalPlayers : NetworkBehaviour {
        private void Start() {
            if (!isLocalPlayer) {
                GetComponentInChildren<Camera>().gameObject.SetActive(false);
            }
        }
    }
}
