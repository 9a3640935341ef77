/*
 * Points the scene's Cinemachine free-look camera at this player's follow and look-at transforms,
 * only for the locally owned player, so remote player objects never take over the camera.
 */
using Cinemachine;
using Mirror;
using UnityEngine;

namespace Multiplayer.PlayerMovementControllers {
    public class AssignCinemachineFreeLookObjectsNetworkBehaviour : NetworkBehaviour {
        [SerializeField] private Transform follow;
        [SerializeField] private Transform lookAt;

        private void Start() {
            if (!isLocalPlayer) return;
            var cinemachineFreeLook = FindObjectOfType<CinemachineFreeLook>();
            cinemachineFreeLook.LookAt = lookAt;
            cinemachineFreeLook.Follow = follow;
        }
    }
}
