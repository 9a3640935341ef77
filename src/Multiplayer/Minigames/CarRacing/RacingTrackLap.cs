/*
 * Tracks laps for one car on the server. Trigger hits on checkpoint objects are recorded by name.
 * Crossing the finish line after at least as many distinct checkpoints as exist completes a lap.
 * Time accumulates only while the handler reports gameRunning and until the lap target is reached.
 * lapsDone, totalTime and bestLapTime are synced; on clients the lapsDone hook stops the car at
 * the target and shows the finish UI for the local player.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class RacingTrackLap : NetworkBehaviour
    {

        public const string tagCheckpointLines = "RacingTrackLapCheckpoint";
        public const string finishLine = "RacingTrackFinishLine";

        private GameObject[] lapCheckpoints;
        private GameObject lapFinishLine;

        [SyncVar(hook = nameof(OnClientLapFinished))]
        public int lapsDone;

        [SyncVar]
        public float totalTime;

        [SyncVar]
        public float bestLapTime;

        private float currentLapTime;

        /// <summary>
        /// Names of checkpoints passed in the current lap; the set ignores repeats, so passing one
        /// checkpoint twice counts once.
        /// </summary>
        HashSet<string> playerInLap = new HashSet<string>();
        public bool carRunning { get; private set; } = true;

        List<float> lapTimes = new List<float>();

        void Start()
        {
            lapCheckpoints = GameObject.FindGameObjectsWithTag(tagCheckpointLines);
            lapFinishLine = GameObject.FindGameObjectWithTag(finishLine);
        }
        void Update()
        {
            if (isServer)
                TrackTime();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!isServer)
                return;

            // Checkpoints are matched by object name, not reference, so two checkpoints sharing a
            // name count as one entry.
            if (lapCheckpoints.Where(g => g.name == other.gameObject.name).Count() > 0)
            {
                playerInLap.Add(other.gameObject.name);
            }

            // The finish line is recognised by tag; it completes a lap only once enough distinct
            // checkpoints have been collected.
            if (other.gameObject.tag == finishLine && playerInLap.Count >= lapCheckpoints.Length)
            {
                OnServerLapFinished();
            }
        }

        [Server]
        void TrackTime()
        {
            // Stops the clock before the start and after the final lap, which freezes totalTime at
            // the finish.
            if (!RacingTrackGameHandler.instance.gameRunning || lapsDone >= RacingTrackGameHandler.lapsRequired)
                return;
            totalTime += Time.deltaTime;
            currentLapTime += Time.deltaTime;
        }

        [Server]
        void OnServerLapFinished()
        {
            print("Lap finished - server");
            playerInLap.Clear();
            lapsDone += 1;
            lapTimes.Add(currentLapTime);
            currentLapTime = 0;
            // bestLapTime is the minimum over all completed laps, recomputed after each lap.
            bestLapTime = lapTimes.Min();
        }

        void OnClientLapFinished(int oldV, int newV)
        {
            print($"Lap finished, total: {newV} - client");
            // Equality makes this run once, on the change that reaches the lap target.
            if (newV == RacingTrackGameHandler.lapsRequired)
            {
                carRunning = false;
                Rigidbody rb = GetComponent<Rigidbody>();
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;

                if (isLocalPlayer)
                {
                    RacingTrackLapTimeUI.instance.SetStartCountdownText("Finished!");
                    // After 3 seconds the banner is cleared and the live board is swapped for the
                    // final board.
                    HelperFunction.Wait(3, () =>
                    {
                        RacingTrackLapTimeUI.instance.SetStartCountdownText("");
                        RacingTrackLapTimeUI.instance.ActivateFinalLeaderboard();
                    });
                }
                print("Car finished");

            }



        }
    }
}
