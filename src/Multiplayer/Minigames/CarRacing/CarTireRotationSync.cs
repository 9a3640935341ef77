/*
 * Mirrors the owning player's front wheel rotation onto other players' copies of the car. Each
 * physics step the local player sends its front-left wheel rotation to the server, which stores it
 * in a synced variable. Every other instance applies that value to both front wheel meshes.
 */
using Mirror;
using Multiplayer.Minigames.CarRacing;
using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class CarTireRotationSync : NetworkBehaviour
    {
        [SerializeField] private Transform frontLeftWheelTransform;
        [SerializeField] private Transform frontRightWheelTransform;
        [SerializeField] private Transform rearLeftWheelTransform;
        [SerializeField] private Transform rearRightWheelTransform;

        /// <summary>
        /// Set only on the server through the command and replicated to clients.
        /// </summary>
        [SyncVar] private Quaternion frontTiresRotation;

        [Command]
        void CmdSetYRotationFrontTires(Quaternion rotation)
        {
            frontTiresRotation = rotation;
        }


        void Start()
        {

        }

        void FixedUpdate()
        {
            if (isLocalPlayer)
            {
                CmdSetYRotationFrontTires(frontLeftWheelTransform.rotation);
            }
            else
            {
                // Both front wheels take the front-left wheel's rotation.
                frontLeftWheelTransform.rotation = frontTiresRotation;
                frontRightWheelTransform.rotation = frontTiresRotation;
            }
        }
    }
}
