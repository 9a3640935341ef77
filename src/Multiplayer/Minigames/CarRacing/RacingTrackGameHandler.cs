/*
 * Runs the server side of the car race. A countdown coroutine lowers a synced counter once per
 * second, then sets gameRunning, which the lap trackers read before they add time. Until exiting
 * is set, every server frame ranks the cars by laps done and then by nearest spawn point index.
 * The ranking is published as a comma-joined string of netIds that clients split back into
 * playerOrder. When the number of cars with at least lapsRequired laps equals the number of
 * connected player objects, it writes the placements, queues achievements for fast laps and
 * returns to the lobby scene 15 seconds later.
 */
using Mirror;
using Multiplayer.Lobby;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Multiplayer.Minigames.CarRacing
{
    public class RacingTrackGameHandler : NetworkBehaviour, LobbyLeaderboard.ILeaderboardEntry
    {
        /// <summary>
        /// Lap target shared by the lap trackers, the end check, the placements and the HUD lap
        /// counter.
        /// </summary>
        public const int lapsRequired = 3;

        /// <summary>
        /// Set in Awake; lap trackers and the HUD reach the handler through this, so a later Awake
        /// replaces an earlier one.
        /// </summary>
        public static RacingTrackGameHandler instance { get; private set; }

        [SyncVar(hook = nameof(OnClientGameRunningChanged))]
        public bool gameRunning = false;

        /// <summary>
        /// Server-written ranking as netIds joined by commas; the hook rebuilds playerOrder from it
        /// on clients.
        /// </summary>
        [SyncVar(hook = nameof(OnPlayerOrderChange))]
        private string playerOrderString = "";
        /// <summary>
        /// On the server this is rebuilt directly in CalculatePlayerOrder right after the string is
        /// written.
        /// </summary>
        public List<string> playerOrder { get; private set; } = new List<string>();

        /// <summary>
        /// The coroutine lowers this to 7, 6, … 0 and finally -1; the hook turns each value into
        /// HUD text.
        /// </summary>
        [SyncVar(hook = nameof(OnStartCountdownChanged))]
        private int startCountdown = 8;

        /// <summary>
        /// Set once the end condition is met, so Update stops ranking and CheckEnd cannot run the
        /// end routine again.
        /// </summary>
        private bool exiting = false;

        [SerializeField]
        private MusicPlayer musicPlayer;
        [SerializeField]
        private AudioSource racingCountdownAudioSource;
        private void Awake()
        {
            instance = this;
            PlayersReadyForMinigameStart.TagToDeleteAfterDestroyStatic = "CyberTruck";
        }

        void Start()
        {

        }

        public void ClientStart()
        {
            musicPlayer.ManualStart();
        }

        /// <summary>
        /// Only the server runs the countdown; clients see it through the synced counter.
        /// </summary>
        public void ServerStart()
        {

            if (isServer)
            {
                StartCoroutine(StartCountdown());
            }

        }

        /// <summary>
        /// Trace: each value 7 down to 0 is held for one second, so gameRunning turns true one
        /// second after 0 ("Go!") appears, and -1 clears the text one second after that.
        /// </summary>
        System.Collections.IEnumerator StartCountdown()
        {

            while (startCountdown > 0)
            {
                this.startCountdown = startCountdown - 1;
                yield return new WaitForSeconds(1);
            }
            gameRunning = true;
            yield return new WaitForSeconds(1);
            this.startCountdown = -1;
        }

        /// <summary>
        /// Runs for every synced change of the counter; the countdown sound is started when the
        /// value 3 arrives.
        /// </summary>
        void OnStartCountdownChanged(int oldV, int newV)
        {
            RacingTrackLapTimeUI.instance.SetStartCountdownText(newV);
            if (newV == 3)
            {
                racingCountdownAudioSource.Play();
            }
        }

        [Server]
        void CheckEnd()
        {
            // Uses equality with the connected player count: with 4 players and 3 finished,
            // nothing happens until the fourth car completes its third lap.
            if (RacingTrackLap.FindObjectsOfType<RacingTrackLap>().Where(g => g.lapsDone >= lapsRequired).ToList().Count == LobbyNetworkManager.GetAllConnectedPlayerGameObjects().Length)
            {
                exiting = true;
                ApplyLeaderboardEntry();
                CheckForAchievementSucceeded();
                // Fires after 15 seconds; exiting is already set, so Update does no more ranking
                // meanwhile.
                HelperFunction.Wait(15f, () =>
                {
                    print("SWITCHTIG SCENE TO LOBBY");
                    LobbyClient.FindObjectOfType<LobbyClient>().ChangeSceneFromServer("LobbyRunning");
                });
            }
        }

        [Server]
        void CheckForAchievementSucceeded()
        {
            string achievement = "BabyRacerLapTime";
            float lapTimeToBeat = 30; //30 seceonds

            // Selects every lap tracker whose best lap is at or under 30 seconds.
            RacingTrackLap[] successLaps = RacingTrackLap.FindObjectsOfType<RacingTrackLap>().Where(g => g.bestLapTime <= lapTimeToBeat).ToArray();
            int amountSuccessPlayers = successLaps.Length;

            Debug.Log(amountSuccessPlayers.ToString() + string.Format(" players succeeded {0}seconds lap time", lapTimeToBeat));

            foreach (RacingTrackLap rtl in successLaps)
            {
                // Only the connection id is captured, so the deferred callback can find that
                // player's object again later by id.
                int conid = rtl.connectionToClient.connectionId;
                // Adds a handler to the lobby return event: 3 seconds after it fires, it stops if
                // the server is no longer active. Otherwise it finds the first NetworkIdentity
                // owned by that connection and starts the achievement. If no object matches, the
                // null access throws, and the exception is logged rather than propagated.
                LobbyOnReturnCodeExecution.OnReturnCodeExecution += () => { HelperFunction.Wait(3f, () => { if (!NetworkServer.active) { Debug.Log("Inactive network server"); return; }       NetworkIdentity player = FindObjectsOfType<NetworkIdentity>().Where(a => a.connectionToClient != null && a.connectionToClient.connectionId == conid).FirstOrDefault(); try { player.gameObject.GetComponent<Achievement>().InitAchievementProcedure(achievement); } catch (System.Exception e) { Debug.LogError(e); } }); };
            }
        }
        void OnPlayerOrderChange(string oldV, string newV)
        {
            // An empty string yields a list with one empty entry, not an empty list.
            playerOrder = new List<string>(newV.Split(','));
        }

        void Update()
        {
            if (exiting)
                return;

            if (!isServer)
                return;

            CalculatePlayerOrder();
            CheckEnd();
        }

        void OnClientGameRunningChanged(bool oldV, bool newV)
        {

        }

        [Server]
        void CalculatePlayerOrder()
        {
            // Track progress is measured by each car's index in this spawn point array; a higher
            // index counts as further along within the same lap count.
            GameObject[] spawnpoints = GameObject.FindGameObjectsWithTag("RacingTrackSpawnPoint");

            // Returns the index of the closest spawn point, or -1 when the array is empty.
            int FindNearestSpawnPoint(Transform os)
            {
                int curMin = -1;
                float curMinDist = float.MaxValue;
                for (int i = 0; i < spawnpoints.Length; i++)
                {
                    Transform t = spawnpoints[i].transform;
                    float dist = Vector3.Distance(os.position, t.position);
                    if (dist < curMinDist)
                    {
                        curMinDist = dist;
                        curMin = i;
                    }
                }
                return curMin;
            }

            RacingTrackLap[] racingTrackLaps = RacingTrackLap.FindObjectsOfType<RacingTrackLap>();
            Dictionary<int, List<RacingTrackLap>> spawnpointMapping = new Dictionary<int, List<RacingTrackLap>>();

            //INit dic
            for (int i = 0; i < spawnpoints.Length; i++)
            {
                if (!spawnpointMapping.ContainsKey(i))
                    spawnpointMapping[i] = new List<RacingTrackLap>();
            }

            //FillDic
            foreach (RacingTrackLap rtl in racingTrackLaps)
            {
                int spID = FindNearestSpawnPoint(rtl.transform);
                spawnpointMapping[spID].Add(rtl);

            }

            // When several cars share a nearest spawn point, they are ordered by distance to the
            // following spawn point, ascending, so the car closer to it comes first.
            foreach (KeyValuePair<int, List<RacingTrackLap>> kvp in spawnpointMapping)
            {
                int spawnpointId = kvp.Key;
                if (spawnpointMapping[spawnpointId].Count > 1)
                {
                    GameObject nextSpawnpoint = HelperFunction.GetNextElementInArray<GameObject>(spawnpoints, spawnpointId);

                    spawnpointMapping[spawnpointId].Sort((RacingTrackLap a, RacingTrackLap b) =>
                    {
                        float aDist = Vector3.Distance(a.transform.position, nextSpawnpoint.transform.position);
                        float bDist = Vector3.Distance(b.transform.position, nextSpawnpoint.transform.position);
                        return aDist.CompareTo(bDist);
                    });
                }
            }


            // Groups cars by laps done, then by nearest spawn point index, keeping the
            // within-spawn order from the sort above.
            Dictionary<int, Dictionary<int, List<RacingTrackLap>>> mapping = new Dictionary<int, Dictionary<int, List<RacingTrackLap>>>();

            foreach (RacingTrackLap rtl in racingTrackLaps)
            {
                if (!mapping.ContainsKey(rtl.lapsDone))
                {
                    mapping[rtl.lapsDone] = new Dictionary<int, List<RacingTrackLap>>();
                }
            }

            //Fill dic lapsDone as key and dictionary as value with lastspawnpointID as key and racingtracklaps int list as value
            foreach (int key in spawnpointMapping.Keys.OrderBy(k => k))
            {
                foreach (RacingTrackLap rtl in spawnpointMapping[key])
                {

                    if (!mapping[rtl.lapsDone].ContainsKey(key))
                    {
                        mapping[rtl.lapsDone][key] = new List<RacingTrackLap>();
                    }
                    mapping[rtl.lapsDone][key].Add(rtl);
                }

            }

            var list = new List<string>();
            // Example: A (2 laps, spawn 5), B (2 laps, spawn 3) and C (3 laps, spawn 0) give the
            // order C, A, B.
            foreach (int lapsdoneKey in mapping.Keys.OrderByDescending(k => k))
            {

                foreach (int spawnpointKey in mapping[lapsdoneKey].Keys.OrderByDescending(k => k))
                {
                    foreach (RacingTrackLap rtl in mapping[lapsdoneKey][spawnpointKey])
                    {
                        list.Add(rtl.netId.ToString());
                    }

                }
            }

            playerOrderString = string.Join(",", list);
            this.playerOrder = new List<string>(this.playerOrderString.Split(','));

        }

        [Server]
        public void ApplyLeaderboardEntry()
        {
            var list = new List<LobbyLeaderboard.PlayerPlacement>();

            // Only finished cars, fastest total first; totalTime stops growing at the lap target,
            // so it is the finishing time.
            List<RacingTrackLap> laps = RacingTrackLap.FindObjectsOfType<RacingTrackLap>().Where(x => x.lapsDone >= lapsRequired).OrderBy(x => x.totalTime).ToList();

            int rank = 1;
            foreach (RacingTrackLap lap in laps)
            {
                list.Add(new LobbyLeaderboard.PlayerPlacement(rank, lap.connectionToClient.connectionId));
                rank++;
            }
            LobbyLeaderboard.instance.AddLeaderboardEntry(UnityEngine.SceneManagement.SceneManager.GetActiveScene(), list.ToArray());
        }
    }
}
