/*
 * Mirrors a player's movement animation values into the inputMagnitude, velocity and isJumping
 * properties. Start finds the movement component on the same object, trying PlayerMovementNoCamera,
 * then PlayerMovementThirdPerson, then PlayerMovement, and records its runtime type and local-player flag. Each
 * frame, Update reads that component's public fields by reflection and copies them when needed, so
 * either movement class only has to expose fields with the expected names and types. The override
 * methods set the same properties directly when they are called.
 */
using Multiplayer;
using Multiplayer.PlayerMovementControllers;
using UnityEngine;

public class SyncVarPlayerAnimationState : PlayerAnimation
{
    private Mirror.NetworkBehaviour playerMovementScript;

    // Store the type of the playerMovementScript at runtime
    private System.Type playerMovementScriptType;

    /// <summary>
    /// Copied once in Start from the movement component, so a later change of authority is not
    /// picked up here.
    /// </summary>
    public bool IsLocalPlayer;

    private Vector3 lastState = new Vector3(0f, 0f, 0f);

    public float inputMagnitude { get; internal set; }
    /// <summary>
    /// Declared with new, so this hides the inherited velocity member: code holding this object as
    /// PlayerAnimation sees the base member, not this property.
    /// </summary>
    public new Vector3 velocity { get; internal set; } = Vector3.zero;
    public bool isJumping { get; internal set; }

    public void Start()
    {
        lastState = gameObject.transform.position;

        playerMovementScript = gameObject.GetComponent<PlayerMovementNoCamera>();

        if (playerMovementScript != null)
        {
            playerMovementScriptType = playerMovementScript.GetType();
        }

        if (playerMovementScript == null)
        {
            playerMovementScript = gameObject.GetComponent<PlayerMovementThirdPerson>();

            if (playerMovementScript != null)
            {
                playerMovementScriptType = playerMovementScript.GetType();
            }
        }

        if (playerMovementScript == null)
        {
            playerMovementScript = gameObject.GetComponent<PlayerMovement>();
        }

        playerMovementScriptType = playerMovementScript.GetType();

        IsLocalPlayer = playerMovementScript.isLocalPlayer;
    }

    private void Update()
    {
        // Use the stored type directly
        bool syncAnimation = (bool)playerMovementScriptType?.GetField("SyncAnimation")?.GetValue(playerMovementScript);

        if (!syncAnimation)
        {
            return;
        }

        // Remote players always copy the values; the local player copies them only when its
        // movement component sets ServerSideAnimation.
        if (!IsLocalPlayer || (bool)playerMovementScriptType.GetField("ServerSideAnimation").GetValue(playerMovementScript))
        {
            UpdateAnimation();
        }
    }

    private void UpdateAnimation()
    {
        inputMagnitude = (float)playerMovementScriptType.GetField("AnimatorInputMagnitude").GetValue(playerMovementScript);
        velocity = (Vector3)playerMovementScriptType.GetField("AnimatorVelocity").GetValue(playerMovementScript);
        isJumping = (bool)playerMovementScriptType.GetField("AnimatorIsJumping").GetValue(playerMovementScript);
    }

    public override void OnInputMagnitudeChange(float inputMagnitude)
    {
        this.inputMagnitude = inputMagnitude;
    }

    public override void OnVelocityChange(Vector3 velocity)
    {
        this.velocity = velocity;
    }

    public override void OnJumpChange(bool isJumping)
    {
        this.isJumping = isJumping;
    }
}
