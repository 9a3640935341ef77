/*
 * Moves a networked laser object in two phases. Init reads one _LaserData entry, turns its from/to
 * spawn names into a start point, an end point and a side point through LaserMinigame, and places
 * the object at the start. Each Update then slides it along the start-to-end line at
 * laser_movement_speed units per second. After that distance is covered, it pushes the laser
 * sideways from the end point toward the side point, by an amount set by the beam angle, until it
 * has gone the side path's length, and then destroys itself.
 */
using System.Collections;
using System;
using System.Linq;
using Mirror;
using Multiplayer.PlayerMovementControllers;
using UnityEngine;
using Random = System.Random;

namespace Multiplayer.Minigames.LaserJumping
{
    public class Laser : NetworkBehaviour
    {
        private const string LASER_BEAM_PERPENDICULAR = "PERPENDICULAR";
        private const string LASER_BEAM_ANGLE = "ANGLE";

        /// <summary>
        /// Set only at the end of Init; until then Update does nothing.
        /// </summary>
        private bool LaserInitialized;
        private GameObject LaserType;
        private GameObject LaserInstance;
        private EGA_Laser LaserScript;
        private string LaserBeamDirectionType;
        private float LaserDistanceToTravelPath1;
        private float LaserDistanceToTravelPath2;
        private float LaserBeamAngle;
        private float LaserMovingSpeed;
        private Vector3 LaserStartVector;
        private Vector3 LaserEndVector;
        private Vector3 LaserBeamEndVector;
        private Vector3 LaserBeamDirectionVector;
        private Vector3 LaserMovementDirectionVector;
        private Vector3 LaserMovementDirectionPerpendicularVector;
        /// <summary>
        /// Starts at LaserStartVector and advances by the laser's step every frame, even after the
        /// laser leaves the start-to-end line, so its overshoot past LaserEndVector drives the
        /// sideways phase.
        /// </summary>
        private Vector3 LaserMovementDirectionExtensionHelperVector;

        /// <summary>
        /// Facing of the beam, computed in Init from the chosen beam direction; this class does not
        /// apply it to its own transform.
        /// </summary>
        public Quaternion RotationQuaternion;

        public void Init(_LaserData LaserData)
        {
            LaserType = LaserMinigame.GetLaserRendererTypeByIndex(LaserData.laser_beam_type);

            // An unknown direction type falls back to the first valid entry, PERPENDICULAR.
            LaserBeamDirectionType = this.ValidLaserBeamDirectionTypes.Contains(LaserData.laser_beam_direction_type) ? LaserData.laser_beam_direction_type : this.ValidLaserBeamDirectionTypes[0];
            Tuple<Vector3, Vector3, Vector3> laserMovingDirections = LaserMinigame.GetTupleOfPossibleLaserMovingDirections(LaserData.spawn.from, LaserData.spawn.to);
            this.LaserStartVector = laserMovingDirections.Item1;
            this.LaserEndVector = laserMovingDirections.Item2;
            // Item3 is a point, so subtracting the start turns it into the side-path vector, whose
            // length becomes the second travel distance.
            this.LaserMovementDirectionPerpendicularVector = laserMovingDirections.Item3 - this.LaserStartVector;
            this.LaserMovementDirectionVector = this.LaserEndVector - this.LaserStartVector;
            this.LaserBeamEndVector = this.LaserMovementDirectionVector + this.LaserMovementDirectionPerpendicularVector;
            this.LaserMovementDirectionExtensionHelperVector = this.LaserStartVector;
            this.LaserMovingSpeed = LaserData.laser_movement_speed;
            this.LaserDistanceToTravelPath1 = this.LaserMovementDirectionVector.magnitude;
            this.LaserDistanceToTravelPath2 = this.LaserMovementDirectionPerpendicularVector.magnitude;
            Vector3 beamDirection = Vector3.zero;
            if (this.LaserBeamDirectionType == "PERPENDICULAR")
            {
                beamDirection = this.LaserMovementDirectionPerpendicularVector;
                // With a zero side path, Update's destroy check (distance from end >= 0) always
                // passes once the first path is done, so a perpendicular laser is removed when it
                // reaches the end point.
                this.LaserDistanceToTravelPath2 = 0.0f;
            }
            if (this.LaserBeamDirectionType == "ANGLE")
            {
                // Random.Next excludes its upper bound, so the angle is a whole number from -20 to
                // 19 degrees, applied as a rotation about world up.
                int angle = this.RANDOM.Next(this.NegativeAngle, this.PositiveAngle);
                beamDirection = Quaternion.AngleAxis(angle, Vector3.up) * (this.LaserStartVector - this.LaserEndVector + this.LaserMovementDirectionPerpendicularVector);
            }
            // Measured against the reversed travel direction; Update uses its tangent to scale the
            // sideways offset.
            this.LaserBeamAngle = Vector3.Angle(beamDirection, -this.LaserMovementDirectionVector);
            this.RotationQuaternion = Quaternion.LookRotation(beamDirection);
            this.gameObject.transform.position = this.LaserMovementDirectionExtensionHelperVector;
            Transform child = this.gameObject.transform.GetChild(0);
            // The first child is moved to the same spot so the visual starts where the laser does.
            child.transform.position = this.gameObject.transform.position;
            this.LaserInitialized = true;
        }



        private float Normalize(float n)
        {
            // Zero maps to -1, not 0.
            return n > 0 ? 1 : -1;
        }

        private void Update()
        {
            if (!LaserInitialized)
                return;
            // Both distances come from the position before this frame's move, so the checks below
            // act on last frame's position.
            var distanceMoved = (this.gameObject.transform.position - LaserStartVector).magnitude;
            var distanceFromEndVector = (gameObject.transform.position - LaserEndVector).magnitude;
            var diffVector = LaserMovementDirectionVector.normalized * LaserMovingSpeed * Time.deltaTime;
            LaserMovementDirectionExtensionHelperVector += diffVector;
            if (distanceMoved >= LaserDistanceToTravelPath1)
            {
                // track 1 traveled, move point for surprise effect
                var extDiffVec = LaserMovementDirectionExtensionHelperVector - LaserEndVector;
                // The sideways offset grows with how far the helper has passed the end: at a 45
                // degree beam angle and 1 unit of overshoot, tan(45°) times 1 gives 1 unit along
                // the side path.
                var newX = Mathf.Tan(LaserBeamAngle * Mathf.Deg2Rad) * extDiffVec.magnitude;
                // Removes the laser once it is at least the side path's length away from the end
                // point.
                if (distanceFromEndVector >= LaserDistanceToTravelPath2 || distanceFromEndVector - LaserDistanceToTravelPath2 < 0.1f && distanceFromEndVector - LaserDistanceToTravelPath2 > 0)
                {
                    Destroy(gameObject);
                    return;
                }
                gameObject.transform.position = LaserEndVector + LaserMovementDirectionPerpendicularVector.normalized * newX;
            }
            else
                gameObject.transform.position += diffVector;
        }

        /// <summary>
        /// Index 0 is the fallback Init uses for an unknown direction type.
        /// </summary>
        private string[] ValidLaserBeamDirectionTypes = new string[] { LASER_BEAM_PERPENDICULAR, LASER_BEAM_ANGLE };
        /// <summary>
        /// Each laser instance has its own generator.
        /// </summary>
        private Random RANDOM = new Random();
        private int NegativeAngle = -20;
        private int PositiveAngle = 20;

        /// <summary>
        /// Serializable data for one laser, read by Init; the field initializers give a
        /// perpendicular beam, speed 2 and renderer type 1 when nothing else sets them.
        /// </summary>
        [Serializable]
        public class _LaserData
        {
            public _LaserSpawn spawn;
            public string laser_beam_direction_type = LASER_BEAM_PERPENDICULAR;
            public float laser_movement_speed = 2f;
            public int laser_beam_type = 1;

            [Serializable]
            public class _LaserSpawn
            {
                public float time = 1f;
                /// <summary>
                /// Spawn point names passed to
                /// LaserMinigame.GetTupleOfPossibleLaserMovingDirections to get the start, end and
                /// side points.
                /// </summary>
                public string from = "";
                public string to = "";
                public float horizontal = 0.5f;
                public float vertical = 0.5f;
            }
        }
    }
}
