/*
 * Puts the local player's car back on the track when it stays tipped over. A coroutine started
 * only on the owning client checks the car's roll every 2.5 seconds, waits 2 more seconds if it is
 * tipped and checks again. If it is still tipped, the car is moved to the nearest tagged spawn
 * point, takes that point's rotation, and has its wheel motor torque and rigidbody velocities
 * cleared so it starts from rest.
 */
using Mirror;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class CarRollingOverCheck : NetworkBehaviour
    {
        private Vector3 lastPosition;
        private Quaternion lastRotation;
        /// <summary>
        /// Spawn point objects in the scene must carry this tag to be found.
        /// </summary>
        public const string SpawnpointTag = "RacingTrackSpawnPoint";

        Transform[] spawnpoints;

        private CarController carController;

        void Start()
        {
            // Spawn points are collected once in Start, so any tagged later are not used.
            spawnpoints = GameObject.FindGameObjectsWithTag(SpawnpointTag).Select(x => x.transform).ToArray();
            carController = GetComponent<CarController>();

            // Only the owning client runs the check, so each car is reset only by the player
            // driving it.
            if(isLocalPlayer) {
                StartCoroutine(CheckRollingOver());
            }
        }

        void Update()
        {
        }

        IEnumerator CheckRollingOver()
        {
            while (true)
            {
                float waitSeconds = 2.5f;
                yield return new WaitForSeconds(waitSeconds);
                int angleZ = 50;
                int angleX = 20;

                //if rolled over, give him two more seconds to stabilize
                if (rolledOver(angleZ, angleX))
                {
                    // The second check means a car that rights itself within 2 seconds is left
                    // alone; a stuck car is reset between 4.5 and 7 seconds after tipping.
                    yield return new WaitForSeconds(2.0f);

                    //if yes respawn
                    if (rolledOver(angleZ, angleX))
                    {
                        print("Rolled over " + (int)transform.localRotation.eulerAngles.z);
                        Transform nearestSpawnpoint = FindNearestSpawnPoint();
                        transform.position = nearestSpawnpoint.position;
                        transform.rotation = nearestSpawnpoint.rotation;

                        carController.frontLeftWheelCollider.motorTorque = 0;
                        carController.frontRightWheelCollider.motorTorque = 0;
                        carController.rearLeftWheelCollider.motorTorque = 0;
                        carController.rearRightWheelCollider.motorTorque = 0;

                        Rigidbody rb = GetComponent<Rigidbody>();

                        // Clearing both velocities keeps the car from carrying its old momentum or
                        // spin into the spawn point.
                        rb.angularVelocity = Vector3.zero;
                        rb.velocity = Vector3.zero;
                    }
                }
            }
        }

        bool rolledOver(int angleZ = 50, int angleX = 20)
        {
            // Euler z lies from 0 to 360, so with angleZ 50 the car counts as rolled for 50
            // through 310: z = 90 is rolled, z = 20 or z = 340 is not.
            int zRot = (int)transform.localRotation.eulerAngles.z;
            int maxRot = 360 - angleZ;
            return zRot <= maxRot && zRot >= angleZ;
        }

        Transform FindNearestSpawnPoint()
        {
            // Returns null when there are no spawn points; on equal distances the earlier point in
            // the array is kept.
            Transform closestSpawnPoint = null;
            float nearestDistance = float.MaxValue;

            foreach (Transform spawnpoint in spawnpoints)
            {
                float distance = Vector3.Distance(transform.position, spawnpoint.position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    closestSpawnPoint = spawnpoint;
                }
            }
            return closestSpawnPoint;
        }
    }
}
