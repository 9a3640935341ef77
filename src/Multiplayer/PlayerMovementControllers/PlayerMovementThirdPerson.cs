/*
 * Moves the local player's character each frame. It reads axis input (zeroed while the lobby chat
 * is open), turns that input by the camera's yaw, applies gravity and a grace-period jump, then
 * moves the CharacterController. Each frame it also sends input magnitude, grounded, jumping and
 * velocity to the server through Commands that store them in SyncVars, and hands the same values
 * to SyncVarPlayerAnimationState. Start must run first, so that the controller and step offset are
 * cached and, for the local player, the camera and the Cinemachine target exist. Copies owned by
 * other clients return at once from Update.
 */
using Cinemachine;
using Multiplayer.Lobby;
using Mirror;
using UnityEngine;

namespace Multiplayer.PlayerMovementControllers
{
    /// <summary>
    /// Thirdperson movement for multiplayer with Mirror.
    /// </summary>
    [RequireComponent(typeof(SyncVarPlayerAnimationState))]
    [RequireComponent(typeof(NetworkTransform))]
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(LobbyClient))]
    public class PlayerMovementThirdPerson : NetworkBehaviour
    {
        [Header("Movement")]
        //ThirdpersonMovement
        public float maximumSpeed = 5.0f;
        /// <summary>
        /// Degrees per second passed to Quaternion.RotateTowards; at 650 and 60 fps the body turns
        /// by about 10.8 degrees per frame.
        /// </summary>
        public int RotationSpeed = 650;

        public float JumpSpeed = 5f;
        /// <summary>
        /// Seconds that a ground contact or a Jump press stays valid; with 0.2, pressing Jump 0.15
        /// s after walking off a ledge still jumps.
        /// </summary>
        public float jumpButtonGracePeriod = 0.2f;

        /// <summary>
        /// Vertical speed carried between frames; gravity is added every frame, and it is reset to
        /// -0.5 within the grace period so each Move still pushes down onto the ground.
        /// </summary>
        public float ySpeed = -.5f;

        public bool checkFallingOff = true;


        [Header("Animation")]
        public bool SyncAnimation = true;

        private CharacterController characterController;

        /// <summary>
        /// Null means no pending ground contact or jump press; a null operand makes the lifted
        /// comparisons in Update evaluate to false.
        /// </summary>
        private float? lastGroundedTime;
        private float? jumpButtonPressedTime;
        /// <summary>
        /// Step offset read in Start, restored near the ground and set to zero in the air.
        /// </summary>
        private float orgininalStepOffset;

        private SyncVarPlayerAnimationState syncPlayerAnimation;

        //CameraController
        public bool ServerSideAnimation;
        private CinemachineFreeLook cinemachineFreeLook;

        private Transform cameraTransform;

        [Header("SyncVars")]
        [SyncVar]
        public float AnimatorInputMagnitude;
        [SyncVar]
        public bool AnimatorIsJumping;
        [SyncVar]
        public Vector3 AnimatorVelocity;
        [SyncVar]
        public bool AnimatorIsGrounded;

        private NetworkIdentity networkIdentity;


        // Use this for initialization
        void Start()
        {
            characterController = gameObject.GetComponent<CharacterController>();
            orgininalStepOffset = characterController.stepOffset;
            syncPlayerAnimation = gameObject.GetComponent<SyncVarPlayerAnimationState>();
            if (isLocalPlayer)
            {
                // Needs an object tagged MainCamera; Update uses its yaw to orient the input.
                cameraTransform = GameObject.FindGameObjectWithTag("MainCamera").transform;
                cinemachineFreeLook = FindObjectOfType<CinemachineFreeLook>();
                // Reuses any free-look camera in the scene or creates one, then aims it at a
                // helper child 1.2 units above the player's origin.
                if (cinemachineFreeLook == null)
                    cinemachineFreeLook = new GameObject("CinemachineFreeLook").AddComponent<CinemachineFreeLook>();
                var lookAt = new GameObject("Look At") { tag = "HelperObject" }.transform;
                lookAt.parent = gameObject.transform;
                lookAt.localPosition = new Vector3(0, 1.2f, 0);
                cinemachineFreeLook.m_Follow = lookAt;
                cinemachineFreeLook.m_LookAt = lookAt;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!isLocalPlayer)
                return;

            float h = Input.GetAxis("Horizontal");
            float v = Input.GetAxis("Vertical");
            // Only horizontal input is cleared, so gravity and jumping still apply while chatting.
            if (LobbyChat.chatOpen) {
                h = 0;
                v = 0;
            }
            var inputDirection = new Vector3(h, 0, v);

            // Clamped so a diagonal input of (1,0,1), whose length is about 1.41, gives full speed
            // rather than more.
            float inputMagnitude = Mathf.Clamp01(inputDirection.magnitude);
            bool grounded = characterController.isGrounded;

            // These Commands run on the server every frame, and the SyncVars then replicate the
            // values to the other clients.
            updateAnimatorInputMagnitude(inputMagnitude);
            updateIsGrounded(grounded);

            syncPlayerAnimation.OnInputMagnitudeChange(inputMagnitude);
            syncPlayerAnimation.OnGroundChange(grounded);

            float speed = inputMagnitude * maximumSpeed;

            // Rotates the input about world up by the camera yaw, so Vertical moves away from the
            // camera; Normalize fixes the length at 1 and speed comes from the clamped magnitude.
            inputDirection = Quaternion.AngleAxis(cameraTransform.rotation.eulerAngles.y, Vector3.up) * inputDirection;
            inputDirection.Normalize();

            //fall down
            ySpeed += Physics.gravity.y * Time.deltaTime;


            if (grounded)
            {
                lastGroundedTime = Time.time;
            }

            if (Input.GetButtonDown("Jump"))
            {
                jumpButtonPressedTime = Time.time;
            }

            // Example: the player is grounded at t=10.0 and presses Jump at t=10.1; both
            // differences are within 0.2, so ySpeed becomes JumpSpeed and both times are cleared
            // so the jump fires only once.
            if (Time.time - lastGroundedTime <= jumpButtonGracePeriod)
            {
                characterController.stepOffset = orgininalStepOffset;
                // Replaces accumulated gravity near the ground, so fall speed does not build up
                // while walking.
                ySpeed = -0.5f;

                bool isJumping = (Time.time - jumpButtonPressedTime <= jumpButtonGracePeriod);

                updateAnimatorIsJumping(isJumping);
                syncPlayerAnimation.OnJumpChange(isJumping);

                if (isJumping)
                {
                    ySpeed = JumpSpeed;
                    jumpButtonPressedTime = null;
                    lastGroundedTime = null;
                }
            }
            else
            {
                characterController.stepOffset = 0;
            }

            Vector3 velocity = inputDirection * speed;

            // Move takes a displacement, so the combined horizontal and vertical speed is scaled
            // by deltaTime.
            velocity.y += ySpeed;

            updateAnimatorVelocity(velocity);
            syncPlayerAnimation.OnVelocityChange(velocity);

            characterController.Move(velocity * Time.deltaTime);


            // Skipped when there is no input, so the character keeps its last facing.
            if (inputDirection != Vector3.zero)
            {
                var toRotation = Quaternion.LookRotation(inputDirection, Vector3.up);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, RotationSpeed * Time.deltaTime);
            }


            if (checkFallingOff)
            {
                FallingOff();
            }
        }

        /// <summary>
        /// Runs on the server when the owning client calls it; the SyncVar then carries the value
        /// to all clients.
        /// </summary>
        [Command]
        private void updateIsGrounded(bool isGrounded)
        {
            AnimatorIsGrounded = isGrounded;
        }

        [Command]
        private void updateAnimatorInputMagnitude(float inputmagnitude)
        {
            AnimatorInputMagnitude = inputmagnitude;
        }

        [Command]
        private void updateAnimatorVelocity(Vector3 velocity)
        {
            AnimatorVelocity = velocity;
        }

        [Command]
        private void updateAnimatorIsJumping(bool isJumping)
        {
            AnimatorIsJumping = isJumping;
        }

        private void FallingOff()
        {

            // Below y = -50 the player is placed back at a fixed point.
            if (transform.position.y < -50)
            {
                gameObject.transform.position = new Vector3(0f, 2f, -20f);
            }

        }
    }
}
