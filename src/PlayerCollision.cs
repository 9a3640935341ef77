/*
 * Only on the server, when this object's character controller runs into an object whose name
 * contains "Player", that object is pushed sideways.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// Class for player collision for moving other players with your own player
/// </summary>
public class PlayerCollision : NetworkBehaviour
{
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!isServer)
        {
            Debug.Log("Not server");
            return;
        }

        Debug.Log("Server collision");

        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);

        if (hit.gameObject.name.Contains("Player"))
        {
            Debug.Log("Character collision");

            CharacterController controller = hit.gameObject.GetComponent<CharacterController>();

            // The vertical part was dropped, so a hit straight down normalizes to zero and pushes
            // nothing; otherwise Move shifts the other player 20 units at once, not scaled by
            // frame time.
            pushDir.Normalize();

            controller.Move(pushDir * 20.0f);
        }
    }
}
