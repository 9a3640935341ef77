/*
 * Turns tire skid trails and a drift sound on while the car is judged to be drifting and off when
 * it stops. Each frame the rigidbody's speed and spin and the grounding of the car's two front
 * wheel colliders decide the state, and the start and stop steps run only when that state changes.
 */
using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class CarEffects : MonoBehaviour
    {
        [SerializeField] private TrailRenderer[] tireMarks;
        private CarController carController;
        private Rigidbody rb;
        private CustomAudioSource driftAudioSource;
        /// <summary>
        /// Tracks the current emitter state so fades and emitter toggles happen once per transition
        /// instead of every frame.
        /// </summary>
        bool trailRendererOn;

        void Start()
        {
            carController = GetComponent<CarController>();
            rb = GetComponent<Rigidbody>();
            driftAudioSource = GetComponent<CustomAudioSource>();
        }

        void Update()
        {
            SkidMarks();
        }

        private void SkidMarks() 
        {
            if(CheckDrift())
            {
                StartTrailRendererEmitter();
                return;
            }
            StopTrailRendererEmitter();
        }

        bool CheckDrift()
        {
            // Drifting means at least 6 m/s linear speed and 1 rad/s angular speed with both front
            // wheels on the ground; a fast straight run or a spin on the spot does not count.
            float minVelocity = 6f;
            float minAngularVelocity = 1f;
            return rb.velocity.magnitude >= minVelocity && rb.angularVelocity.magnitude >= minAngularVelocity && carController.frontLeftWheelCollider.isGrounded && carController.frontRightWheelCollider.isGrounded;
        }

        void StartTrailRendererEmitter()
        {
            if(trailRendererOn)
            {
                return;
            }

            driftAudioSource.FadeIn();
            foreach (TrailRenderer tireMark in tireMarks)
            {
                tireMark.emitting = true;
            }
            trailRendererOn = true;
        }

        void StopTrailRendererEmitter()
        {
            if (!trailRendererOn)
            {
                return;
            }
            // The drift sound fades in when marks start and fades out when they stop.
            driftAudioSource.FadeOut(0);
            foreach (TrailRenderer tireMark in tireMarks)
            {
                tireMark.emitting = false;
            }
            trailRendererOn = false;
        }
    }
}
