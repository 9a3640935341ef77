using Mirror;
using UnityEngine;

/// <summary>
/// Player movement class
/// </summary>
public class PlayerMovement : NetworkBehaviour
{
    [Header("Movement")]
    public float maximumSpeed = 5.0f;
    public int RotationSpeed = 650;
    public float JumpSpeed = 5.0f;
    public float jumpButtonGracePeriod = 0.2f;
    public bool checkFallingOff = true;

    [Header("Animation")]
    public bool SyncAnimation = true;

    [SyncVar]
    public float AnimatorInputMagnitude;
    [SyncVar]
    public bool AnimatorIsJumping;
    [SyncVar]
    public Vector3 AnimatorVelocity;
    [SyncVar]
    public bool AnimatorIsGrounded;



    private float? lastGroundedTime;
    private float? jumpButtonPressedTime;

    public float ySpeed;
    private float orgininalStepOffset;

    public bool ServerSideAnimation;

    [Header("Camera")]
    public Transform mainCamera;
    public Cinemachine.CinemachineFreeLook cinemachineFreeLook;

    private CharacterController characterController;

    private SyncVarPlayerAnimationState syncPlayerAnimation;

    private Transform cameraTransform;

    /// <summary>
    /// On start set variables and shit
    /// </summary>
    void Start()
    {
        characterController = gameObject.GetComponent<CharacterController>();

        // If characterController is not set, initialize version that i know works
        if (characterController == null)
        {
            characterController = gameObject.AddComponent<CharacterController>();
            characterController.slopeLimit = 45;
            characterController.stepOffset = 0.3f;
            characterController.skinWidth = 0.08f;
            characterController.minMoveDistance = 0.001f;
            characterController.center = new Vector3(0, 1, 0);
            characterController.radius = 0.29f;
            characterController.height = 2;

        }

        orgininalStepOffset = characterController.stepOffset;

        syncPlayerAnimation = gameObject.GetComponent<SyncVarPlayerAnimationState>();

        if (syncPlayerAnimation == null)
        {
            syncPlayerAnimation = gameObject.AddComponent<SyncVarPlayerAnimationState>();
        }


        if (isLocalPlayer)
        {
            cameraTransform = GameObject.FindGameObjectWithTag("MainCamera").transform;
            cinemachineFreeLook = GameObject.Find("CinemachineFreeLook").GetComponent<Cinemachine.CinemachineFreeLook>();




            // Spawn new game object empty that is pivot point of character
            GameObject newGameObject = new GameObject("Look At"); 
            newGameObject.tag = "HelperObject";
            Transform lookAt = newGameObject.transform;
            lookAt.parent = gameObject.transform;
            lookAt.localPosition = new Vector3(0, 1.2f, 0);

            // Setting cinemachine to follow and lookat pivot point object
            cinemachineFreeLook.m_Follow = lookAt;
            cinemachineFreeLook.m_LookAt = lookAt;

        }
    }

    /// <summary>
    /// Handle every localuser input. Movement and rotation of character
    /// </summary>
    void Update()
    {
        // If isLocalPlayer get input
        if (isLocalPlayer)
        {
            // Getting direction 
            float horizontal = Input.GetAxis("Horizontal");
            float vertical = Input.GetAxis("Vertical");
            Vector3 direction = new Vector3(horizontal, 0.0f, vertical);

            // Getting inputmagnitude
            float inputMagnitude = Mathf.Clamp01(direction.magnitude);
            // Sets grounded
            bool isGrounded = characterController.isGrounded;
            updateAnimatorInputMagnitude(inputMagnitude);
            updateIsGrounded(isGrounded);

            syncPlayerAnimation.OnInputMagnitudeChange(inputMagnitude);
            syncPlayerAnimation.OnGroundChange(isGrounded);

            float speed = inputMagnitude * maximumSpeed;

            // Make the movement direction always be the cameras forward
            direction = Quaternion.AngleAxis(cameraTransform.rotation.eulerAngles.y, Vector3.up) * direction;
            direction.Normalize();

            // Gravity
            ySpeed += Physics.gravity.y * Time.deltaTime;


            // Check if grounded before, else spamable jump every grace period
            if (isGrounded)
                lastGroundedTime = Time.time;

            // If jump pressed save time
            if (Input.GetButtonDown("Jump"))
                jumpButtonPressedTime = Time.time;

            // If grounded or within grace period jump
            if (Time.time - lastGroundedTime <= jumpButtonGracePeriod)
            {
                characterController.stepOffset = orgininalStepOffset;
                ySpeed = -0.5f;
                var didjump = Time.time - jumpButtonPressedTime <= jumpButtonGracePeriod;
                updateAnimatorIsJumping(didjump);
                syncPlayerAnimation.OnJumpChange(didjump);
                // If in jump grace period, is jump button was pressed, jump
                if (didjump)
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

            // Multiply the inputmagnitude with direction to get velocity
            Vector3 velocity = direction * speed;
            velocity.y += ySpeed;

            updateAnimatorVelocity(velocity);

            syncPlayerAnimation.OnVelocityChange(velocity);

            // Move the character with velocity * time since last sent frame
            characterController.Move(velocity * Time.deltaTime);
            
            // Rotating the character direction to velocity
            if (direction != Vector3.zero)
            {
                // Get a rotation looking towards velocity
                Quaternion toRotation = Quaternion.LookRotation(direction, Vector3.up);

                // Rotates from current rotation towards wanted rotation
                transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, RotationSpeed * Time.deltaTime);
            }

            if (checkFallingOff)
            {
                FallingOff();
            }


        }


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
