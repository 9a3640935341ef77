/*
 * Keeps the last velocity, input magnitude, jump and grounded values in public fields, with empty
 * virtual change hooks that subclasses override to react to each new value.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// Base class for player animation last values
/// </summary>
public class PlayerAnimation : NetworkBehaviour
{
    public Vector3 LastVelocity = Vector3.zero;
    public float LastInputMagnitude = 0;
    public bool LastIsJumping = false;
    public bool LastIsGrounded = false;

    public virtual void OnInputMagnitudeChange(float inputMagnitude)
    {

    }

    public virtual void OnVelocityChange(Vector3 velocity)
    {

    }

    public virtual void OnJumpChange(bool isJumping)
    {

    }
    public virtual void OnGroundChange(bool isGrounded)
    {

    }
}
