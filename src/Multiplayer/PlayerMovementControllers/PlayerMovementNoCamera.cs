using Mirror;
using Multiplayer.Lobby;
using UnityEngine;

namespace Multiplayer.PlayerMovementControllers
{
    /// <summary>
    /// This is a PlayerMovementController script that you attach to your networked Player prefab.
    /// Read the comments to understand what the different parts of this script are doing.
    /// </summary>
    [RequireComponent(typeof(SyncVarPlayerAnimationState))]
    [RequireComponent(typeof(NetworkTransform))]
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(LobbyClient))]
    public class PlayerMovementNoCamera : NetworkBehaviour
    {
        [Header("Movement")]
        public float maximumSpeed = 5.0f;
        public int RotationSpeed = 650;
        public float JumpSpeed = 5.0f;
        public float jumpButtonGracePeriod = 0.2f;
        public float ySpeed = -0.5f;
        public bool checkFallingOff = true;

        [Header("Animation")]
        public bool SyncAnimation = true;
        public bool ServerSideAnimation = false;

        //Animation SyncVars - Server side updates them so all clients receive the values via SyncVar
        [Header("SyncVars")]
        [SyncVar] public float AnimatorInputMagnitude;
        [SyncVar] public bool AnimatorIsJumping;
        [SyncVar] public Vector3 AnimatorVelocity;
        [SyncVar] public bool AnimatorIsGrounded;

        private float? lastGroundedTime = null;
        private float? jumpButtonPressedTime = null;
        private CharacterController characterController;
        private float orgininalStepOffset;
        private SyncVarPlayerAnimationState syncPlayerAnimation;
        private NetworkIdentity networkIdentity;

        void Awake()
        {
            characterController = GetComponent<CharacterController>();
            syncPlayerAnimation = GetComponent<SyncVarPlayerAnimationState>();
            networkIdentity = GetComponent<NetworkIdentity>();
        }

        // Start is called before the first frame update
        void Start()
        {
            orgininalStepOffset = characterController.stepOffset;
        }

        void Update()
        {
            //We return if we are not the localPlayer because we do not need to update our position, this is done by the servor and the NetworkTransform will
            //replicate the changes to our position to the other clients. We only need to handle the local player input and calculating a new position for us.
            if (!isLocalPlayer)
            {
                // Exit early so no input is read and the player does not move.
                return;
            }

            // --- LOGIC FOR LOCAL PLAYER ---
            // Read the players Input
            float horizontalInput = Input.GetAxis("Horizontal");
            float verticalInput = Input.GetAxis("Vertical");

            // Movement input is ignored while the chat is open
            if (LobbyChat.chatOpen == true)
            {
                horizontalInput = 0.0f;
                verticalInput = 0.0f;
            }

            // takes input input and translates input to a Vector3 for later calculations
            Vector3 inputVector = new Vector3(horizontalInput, 0, verticalInput);
            // clamp the magnitude of the input vector to between 0 and 1
            float inputMagnitude = Mathf.Clamp01(inputVector.magnitude);
            bool isGrounded  = characterController.isGrounded;

            updateAnimatorInputMagnitude(inputMagnitude);
            updateIsGrounded(isGrounded);
            syncPlayerAnimation.OnInputMagnitudeChange(inputMagnitude);
            syncPlayerAnimation.OnGroundChange(isGrounded);

            // controls and calulcates the speed the player walks based on input
            float speed = inputMagnitude * maximumSpeed;

            // inputvector normalized results in a vector with a magnitude of 1
            // this prevents player from moving faster diagonally
            inputVector.Normalize();

            // uses the unity.gravity.y to calculate and cause the player to fall down ground
            ySpeed += Physics.gravity.y * Time.deltaTime;

            // remembers the lastgroundedtime when grounded
            if (isGrounded)
                lastGroundedTime = Time.time;

            // remembers the jumpButtonPressedTime when jump is pressed
            if (Input.GetButtonDown("Jump"))
                jumpButtonPressedTime = Time.time;

            // if grounded
            if (Time.time - lastGroundedTime <= jumpButtonGracePeriod)
            {
                characterController.stepOffset = orgininalStepOffset;
                ySpeed = -0.5f;

                // if jumping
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

            // inputvector multiplied by speed to make the player walk over the ground
            Vector3 velocity = inputVector * speed;
            velocity.y += ySpeed;

            updateAnimatorVelocity(velocity);
            syncPlayerAnimation.OnVelocityChange(velocity);

            characterController.Move(velocity * Time.deltaTime);

            if (inputVector != Vector3.zero)
            {
                Quaternion toRotation = Quaternion.LookRotation(inputVector, Vector3.up);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, RotationSpeed * Time.deltaTime);
            }

            if(checkFallingOff)
                FallingOff();
        }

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
            if (transform.position.y < -50)
            {
                gameObject.transform.position = new Vector3(0, 2, -20);
            }
        }
    }
}
