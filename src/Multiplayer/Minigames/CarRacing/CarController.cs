/*
 * Drives a physics car from keyboard input through four wheel colliders and keeps the visible
 * wheel meshes aligned with them. Start sets the rigidbody's center of mass and the wheel substep
 * settings. Each physics step, FixedUpdate reads the input and then forces zero throttle, zero
 * steering and full braking unless both the car's lap script and the game handler report running.
 * It then applies torque, braking and steering in that order and finally copies each collider's
 * pose onto its wheel mesh.
 */
using Multiplayer.Minigames.CarRacing;
using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class CarController : MonoBehaviour
    {
        /// <summary>
        /// Per-step input; GetInput overwrites these at the start of each FixedUpdate, so nothing
        /// carries over between steps.
        /// </summary>
        private float horizontalInput;
        private float verticalInput;
        private float steerAngle;
        private bool isBreaking;
        /// <summary>
        /// Public so CarEffects can read front-wheel grounding and CarRollingOverCheck can zero
        /// motor torque after a respawn.
        /// </summary>
        [SerializeField] public WheelCollider frontLeftWheelCollider;
        [SerializeField] public WheelCollider frontRightWheelCollider;
        [SerializeField] public WheelCollider rearLeftWheelCollider;
        [SerializeField] public WheelCollider rearRightWheelCollider;

        [SerializeField] private Transform frontLeftWheelTransform;
        [SerializeField] private Transform frontRightWheelTransform;
        [SerializeField] private Transform rearLeftWheelTransform;
        [SerializeField] private Transform rearRightWheelTransform;
        [SerializeField] private float maxSteeringAngle = 30;
        [SerializeField] private float motorForce = 50;
        /// <summary>
        /// Per-axle multipliers applied on top of motorForce; with the defaults, full throttle
        /// gives 1 * 50 * 1 = 50 torque on each driven wheel.
        /// </summary>
        [SerializeField] private float motorForceFront = 1;
        [SerializeField] private float motorForceRear = 1;

        /// <summary>
        /// Both flags may be set for all-wheel drive; with neither set, HandleMotor never assigns
        /// motor torque.
        /// </summary>
        [SerializeField] private bool frontWheelDrive;
        [SerializeField] private bool rearWheelDrive;

        [SerializeField] private Transform centerOfMass;
        private RacingTrackLap racingTrackLapScript;

        void Start()
        {
            // FixedUpdate reads this without a null check, so a RacingTrackLap must sit on the
            // same GameObject.
            racingTrackLapScript = GetComponent<RacingTrackLap>();
            // The rigidbody takes its center of mass from the marker transform's local position.
            GetComponent<Rigidbody>().centerOfMass = centerOfMass.localPosition;

            foreach (WheelCollider wheel in GetComponentsInChildren<WheelCollider>()) {
                // Unity's arguments are speed threshold, substeps below it and substeps above it:
                // 12 substeps under 5 m/s, 10 above.
                wheel.ConfigureVehicleSubsteps(5, 12, 10);
            }
        }
        void Update()
        {

        }

        private void FixedUpdate()
        {
            GetInput();

            // When the car or the round is not running, input is replaced so the car holds still
            // on brakes rather than coasting.
            if (!(racingTrackLapScript.carRunning && RacingTrackGameHandler.instance.gameRunning)) {
                verticalInput = 0;
                horizontalInput = 0;
                isBreaking = true;
            }

            HandleMotor();
            HandleSteering();
            UpdateWheels();
        }

        private void GetInput()
        {
            // Unity axes return values from -1 to 1, with keyboard smoothing.
            horizontalInput = Input.GetAxis("Horizontal");
            verticalInput = Input.GetAxis("Vertical");
            isBreaking = Input.GetKey(KeyCode.Space);
        }

        private void HandleSteering() 
        {
            // Only the front wheels steer; for example, input 0.5 with the default 30 gives 15
            // degrees.
            steerAngle = maxSteeringAngle * horizontalInput;
            frontLeftWheelCollider.steerAngle = steerAngle;
            frontRightWheelCollider.steerAngle = steerAngle;
        }

        private void HandleMotor()
        {

            if (frontWheelDrive)
            {
                frontLeftWheelCollider.motorTorque = verticalInput * motorForce * motorForceFront;
                frontRightWheelCollider.motorTorque = verticalInput * motorForce * motorForceFront;
            }
            if (rearWheelDrive)
            {
                rearLeftWheelCollider.motorTorque = verticalInput * motorForce * motorForceRear;
                rearRightWheelCollider.motorTorque = verticalInput * motorForce * motorForceRear;
            }
            // Braking is all-or-nothing: 3000 on all four wheels, or 0, which releases the brakes
            // on the next step.
            float currentBreakForce = isBreaking ? 3000f : 0f;
            frontLeftWheelCollider.brakeTorque = currentBreakForce;
            frontRightWheelCollider.brakeTorque = currentBreakForce;
            rearLeftWheelCollider.brakeTorque = currentBreakForce;
            rearRightWheelCollider.brakeTorque = currentBreakForce;
        }

        private void UpdateWheels()
        {
            UpdateWheelPos(frontLeftWheelCollider, frontLeftWheelTransform);
            UpdateWheelPos(frontRightWheelCollider, frontRightWheelTransform);
            UpdateWheelPos(rearLeftWheelCollider, rearLeftWheelTransform);
            UpdateWheelPos(rearRightWheelCollider, rearRightWheelTransform);
        }

        private void UpdateWheelPos(WheelCollider wheelCollider, Transform trans)
        {
            Vector3 pos;
            Quaternion rot;
            // Gives the wheel's world pose including suspension travel and spin, which is copied
            // onto the mesh.
            wheelCollider.GetWorldPose(out pos, out rot);
            trans.rotation = rot;
            trans.position = pos;
        }
    }

}
