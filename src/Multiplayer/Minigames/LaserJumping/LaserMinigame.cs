/*
 * Runs a networked laser-jumping round made of several timed sequences, each parsed from a JSON
 * text asset. The server picks a sequence by difficulty and spawns its lasers on a schedule
 * through coroutines, while every peer runs the music, the countdown and the map divider lasers. A
 * sequence ends when the countdown runs out or when every player has been hit; the server detects
 * this in Update and starts the end coroutine locally and, through client RPCs, on clients.
 * Between sequences the server advances the counter, picks the next sequence, resets players and
 * every peer calls InitLasers again; after the last one the server writes a leaderboard entry and
 * plays the end screen. Static corner vectors and renderer prefabs let laser data resolve named
 * directions and renderer types without an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Multiplayer.Lobby;
using Mirror;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

#pragma warning disable CS0108
namespace Multiplayer.Minigames.LaserJumping
{


    public class LaserMinigame : NetworkBehaviour, LobbyLeaderboard.ILeaderboardEntry
    {
        [SyncVar] private int readyUpCount = 0;


        /// <summary>
        /// The counter starts at 1 and the match ends when currentNumberOfPlayedSequence equals
        /// this value; with 5 the rounds are one of difficulty at most 1, three between 1 and 5
        /// exclusive, and a last one of difficulty 5 or more.
        /// </summary>
        [field: SerializeField]
        public int totalNumberOfSequences { get; private set;} = 5;


        [Header("Laser Sequences")]
        [SerializeField]
        TextAsset[] Files;

        public LaserMinigameSquence[] LaserMinigameSquences { get; private set; }

        /// <summary>
        /// Stays -1 until the server's Start picks a sequence; clients read it in Start's delayed
        /// callback and in InitLasers, so it must have synced by then.
        /// </summary>
        [SyncVar]
        public int selectedSequence = -1;

        [SyncVar]
        public int currentNumberOfPlayedSequence = 0;

        [Header("Laser Prefabs")]
        [SerializeField]
        private GameObject LaserPrefab;

        private GameObject LaserParentObject;

        /// <summary>
        /// Static copy so the static GetLaserRendererTypeByIndex can work without an instance; each
        /// Awake overwrites it.
        /// </summary>
        private static GameObject[] LaserRendererPrefabsStatic;

        //index 0 is standard
        [SerializeField]
        private GameObject[] LaserRendererPrefabs;

        [SerializeField]
        private GameObject HorizontalLaser;

        [SerializeField]
        private GameObject VerticalLaser;

        [SerializeField]
        private GameObject[] HorizontalLaserArcs;

        [SerializeField]
        private GameObject[] VerticalLaserArcs;

        
        /// <summary>
        /// the height of the lasers in world pos
        /// </summary>
        private static float Y = 0.8f;

        /// <summary>
        /// Static initializers run in textual order, so Y must stay declared above these corners or
        /// they would be built with a height of 0. The corners span about 17.011 units in X and
        /// 10.36 in Z.
        /// </summary>
        public static Vector3 LEFT_TOP = new Vector3(-8.582f, Y, -44.543f);

        public static Vector3 LEFT_BOTTOM = new Vector3(-8.582f, Y, -54.903f);

        public static Vector3 RIGHT_TOP = new Vector3(8.429f, Y, -44.543f);

        public static Vector3 RIGHT_BOTTOM = new Vector3(8.429f, Y, -54.903f);

        /// <summary>
        /// Names accepted by FindVectorByStringDirection, one per corner.
        /// </summary>
        private const string VECTOR_STRING_LEFT_TOP = "LEFT_TOP";
        private const string VECTOR_STRING_LEFT_BOTTOM = "LEFT_BOTTOM";
        private const string VECTOR_STRING_RIGHT_TOP = "RIGHT_TOP";
        private const string VECTOR_STRING_RIGHT_BOTTOM = "RIGHT_BOTTOM";

        

        /// <summary>
        /// Each entry holds two corners joined by one rectangle edge, followed by the corner next
        /// to the first one along the other axis; all four edges appear in both directions, which
        /// gives eight entries, and GetTupleOfPossibleLaserMovingDirections matches on the first
        /// two items.
        /// </summary>
        private static Tuple<Vector3, Vector3, Vector3>[] PossibleLaserMovingDirections =
        {
            new Tuple<Vector3, Vector3, Vector3>(LEFT_TOP, LEFT_BOTTOM, RIGHT_TOP),
            new Tuple<Vector3, Vector3, Vector3>(LEFT_BOTTOM, LEFT_TOP, RIGHT_BOTTOM),
            new Tuple<Vector3, Vector3, Vector3>(LEFT_TOP, RIGHT_TOP, LEFT_BOTTOM),
            new Tuple<Vector3, Vector3, Vector3>(RIGHT_TOP, LEFT_TOP, RIGHT_BOTTOM),
            new Tuple<Vector3, Vector3, Vector3>(RIGHT_TOP, RIGHT_BOTTOM, LEFT_TOP),
            new Tuple<Vector3, Vector3, Vector3>(RIGHT_BOTTOM, RIGHT_TOP, LEFT_BOTTOM),
            new Tuple<Vector3, Vector3, Vector3>(LEFT_BOTTOM, RIGHT_BOTTOM, LEFT_TOP),
            new Tuple<Vector3, Vector3, Vector3>(RIGHT_BOTTOM, LEFT_BOTTOM, RIGHT_TOP)
        };

        [Header("Animation")]
        [SerializeField]
        private bool skipAnimation = false;

        [SerializeField]
        private Animator startAnimatiorComponent;

        [Header("Camera")]
        [SerializeField]
        private GameObject MainCamera;

        [Header("Music")]
        [SerializeField]
        private CustomAudioSource IntroMusic;

        [Header("Music")]
        [SerializeField]
        private CustomAudioSource BackgroundMusic;

        [Header("RequiredReferences")]
        [SerializeField]
        private DigitalTimerCountdown countdown;

        /// <summary>
        /// Holds the laser spawn and divider coroutines, so LaserSequenceEnded can stop any that
        /// have not finished yet.
        /// </summary>
        private List<Coroutine> coroutinesToEnd = new List<Coroutine>();

        /// <summary>
        /// True only while a sequence is running; Update's all-hit check requires it, so the end
        /// cannot fire during the intermission while players may still be flagged as hit.
        /// </summary>
        [SyncVar]
        public bool vulnerable = false;

        #region Start & Stop Callbacks

        void Awake()
        {
            PlayersReadyForMinigameStart.TagToDeleteAfterDestroyStatic = "LaserJumpingPlayer";

            LaserParentObject = new GameObject("LASERS");

            LaserRendererPrefabsStatic = LaserRendererPrefabs;

            // Parsing runs on the server and on every client, so each side has the full array
            // before Start or InitLasers index it.
            LaserMinigameSquences = new LaserMinigameSquence[Files.Length];

            for (int i = 0; i < Files.Length; i++)
            {
                LaserMinigameSquences[i] = JsonUtility.FromJson<LaserMinigameSquence>(Files[i].text);
            }
        }


        void Start()
        {
            if (isServer)
            {
                vulnerable = false;

                // The first round only draws from sequences of difficulty 1 or lower, and the
                // counter starts at 1.
                this.selectedSequence = selectLaserSequence((c) => c.difficulty <= 1);

                this.currentNumberOfPlayedSequence = 1;
            }

            // Runs on every peer after 6 seconds; if selectedSequence were still -1 here, the
            // array access would throw.
            HelperFunction.Wait(6.0f, () =>
            {
                this.countdown.setText(LaserMinigameSquences[this.selectedSequence].total_time);
            });
        }

        /// <summary>
        /// Collects the indices of the sequences that pass the filter and returns one of them
        /// through HelperFunction.RandomArrayElement; for example, difficulties [1,3,5,2] with the
        /// filter difficulty &gt; 1 &amp;&amp; difficulty &lt; 5 give the candidates [1,3].
        /// </summary>
        private int selectLaserSequence(Func<LaserMinigameSquence, bool> filter)
        {
            List<int> list = new List<int>();

            for (int i = 0; i < LaserMinigameSquences.Length; i++)
            {
                LaserMinigameSquence c = LaserMinigameSquences[i];
                if (filter(c))
                {
                    list.Add(i);
                }
            }

            return HelperFunction.RandomArrayElement(list.ToArray());
        }


        #endregion
        //this is called from start animation end, to begin laser spawns
        public void InitLasers()
        {
            // The flag is a SyncVar, so only the server writes it.
            if (isServer)
            {
                vulnerable = true;
            }

            BackgroundMusic.Play();

            LaserMinigameSquence squence = LaserMinigameSquences[this.selectedSequence];

            // Update counts this value down on each peer until the countdown reports time up.
            countdown.currentTime = squence.total_time;

            // Only the server spawns lasers, because NetworkServer.Spawn sends them on to clients.
            if (isServer)
            {
                foreach (Laser._LaserData d in squence.lasers)
                {
                    coroutinesToEnd.Add(StartCoroutine(InstantiateLaser(d)));
                }
            }

            // Divider lasers are scene objects switched on locally on every peer; a value of 0 or
            // less means the sequence has none.
            if (squence.map_divider_laser_horizontal > 0)
            {
                this.coroutinesToEnd.Add(StartCoroutine(InstantiateMapDividerLaser(HorizontalLaserArcs, HorizontalLaser, squence.map_divider_laser_horizontal)));
            }
            if (squence.map_divider_laser_vertical > 0)
            {
                this.coroutinesToEnd.Add(StartCoroutine(InstantiateMapDividerLaser(VerticalLaserArcs, VerticalLaser, squence.map_divider_laser_vertical)));
            }
        }

        public void StartGame()
        {
            // Deactivates every object tagged MainCamera so only this minigame's camera renders,
            // shows the edge lasers the animation would have enabled, then starts the sequence at
            // once.
            if (skipAnimation)
            {

                GameObject[] gs = GameObject.FindGameObjectsWithTag("MainCamera");

                foreach (GameObject g in gs)
                {
                    g.SetActive(false);
                }

                MainCamera.SetActive(true);
                 startAnimatiorComponent.gameObject.GetComponent<LaserMinigameMapAnimation>().EnableEdgeLasers();

                InitLasers();
            }
            else
            {
                // Plays the start animation on layer 0 together with the intro music; lasers do
                // not start here.
                startAnimatiorComponent.Play("LaserMinigameMapAnimationStart", 0);

                IntroMusic.Play();
            }
        }

        /// <summary>
        /// Shows the warning arcs 2.5 seconds before the laser; for example, with time 10 the arcs
        /// appear at 7.5 s, the laser at 10 s, and the arcs hide at 10.4 s. The laser stays active
        /// until LaserSequenceEnded turns it off.
        /// </summary>
        IEnumerator InstantiateMapDividerLaser(GameObject[] arcs, GameObject laser, float time)
        {

            float pre = time - 2.5f;
            yield return new WaitForSeconds(pre);

            ToggleObjects(arcs, true);

            yield return new WaitForSeconds(time - pre);

            laser.SetActive(true);

            yield return new WaitForSeconds(0.4f);

            ToggleObjects(arcs, false);
        }


        [Server]
        IEnumerator InstantiateLaser(Laser._LaserData laserData)
        {

            // All spawn coroutines start together in InitLasers, so spawn.time counts from the
            // start of the sequence.
            yield return new WaitForSeconds(laserData.spawn.time);

            GameObject spawnedObj = Instantiate(LaserPrefab);

            Laser laserObjectComponent = spawnedObj.GetComponent<Laser>();
            // The rotation is read only after Init and applied before NetworkServer.Spawn sends
            // the object to clients.
            laserObjectComponent.Init(laserData);

            spawnedObj.transform.rotation = laserObjectComponent.RotationQuaternion;

            NetworkServer.Spawn(spawnedObj);
        }
        
        private void ToggleObjects(GameObject[] objs, bool active)
        {
            foreach (GameObject obj in objs)
            {
                obj.SetActive(active);
            }
        }

        /// <summary>
        /// Returns the entry whose first two corners match the given names; for example,
        /// ("LEFT_TOP","RIGHT_TOP") yields LEFT_BOTTOM as the third corner. Diagonal or unknown
        /// pairs log an error and return an all-zero tuple.
        /// </summary>
        public static Tuple<Vector3, Vector3, Vector3> GetTupleOfPossibleLaserMovingDirections(string v1, string v2)
        {
            foreach (Tuple<Vector3, Vector3, Vector3> t in PossibleLaserMovingDirections)
            {
                if (t.Item1 == FindVectorByStringDirection(v1) && t.Item2 == FindVectorByStringDirection(v2))
                {
                    return t;
                }
            }

            Debug.LogError("Invalid Tuple vector" + v1 + " - " + v2);
            return new Tuple<Vector3, Vector3, Vector3>(Vector3.zero, Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// An unknown name gives Vector3.zero, which matches no corner because every corner has
        /// height Y.
        /// </summary>
        private static Vector3 FindVectorByStringDirection(string v1)
        {
            switch (v1)
            {
                case VECTOR_STRING_LEFT_TOP:
                    return LEFT_TOP;
                case VECTOR_STRING_LEFT_BOTTOM:
                    return LEFT_BOTTOM;
                case VECTOR_STRING_RIGHT_TOP:
                    return RIGHT_TOP;
                case VECTOR_STRING_RIGHT_BOTTOM:
                    return RIGHT_BOTTOM;
            }

            Debug.LogError("Invalid Tuple vector " + v1);

            return Vector3.zero;
        }

        /// <summary>
        /// The loop acts as a bounds check: an index from 0 to Length-1 returns that prefab, while
        /// a negative or too large index logs an error and falls back to entry 0.
        /// </summary>
        public static GameObject GetLaserRendererTypeByIndex(int index)
        {
            for (int i = 0; i < LaserRendererPrefabsStatic.Length; i++)
            {
                if (i == index)
                {
                    return LaserRendererPrefabsStatic[index];
                }
            }

            Debug.LogError("LaserType index out of bounds " + index + " max length " + LaserRendererPrefabsStatic.Length);
            return LaserRendererPrefabsStatic[0];
        }


        void Update()
        {
            // -1 marks a stopped countdown; otherwise every peer counts it down by the frame time.
            if (this.countdown.currentTime != -1)
            {
                this.countdown.currentTime -= Time.deltaTime;
            }

            // Clearing timeUp on the server keeps this branch to a single run. The end coroutine
            // starts locally, and the RPC starts it on clients with earlyEnded false.
            if (this.countdown.timeUp)
            {
                if (isServer)
                {
                    countdownEnd();


                    this.countdown.timeUp = false;

                    StartCoroutine(LaserSequenceEnded(false));

                    LaserSequenceEndedClient(false);
                }
            }

            // Looked up every frame. With no LaserHitted objects the count check is 0 == 0, so it
            // passes whenever vulnerable is true.
            LaserHitted[] lhs = FindObjectsOfType<LaserHitted>();

            //is last surviver
            if (lhs.Where(a => a.hitted_sync).ToArray().Length == lhs.Length && this.vulnerable)
            {
                if (isServer)
                {
                    // Cleared first so the next frame does not trigger again. The countdown is
                    // also stopped directly on the server, since the countdownEnd RPC runs on
                    // clients.
                    vulnerable = false;

                    countdownEnd();


                    this.countdown.currentTime = -1;


                    countdown.timeUp = false;

                    StartCoroutine(LaserSequenceEnded(true));

                    LaserSequenceEndedClient(true);
                }
            }
        }

        [ClientRpc]
        private void LaserSequenceEndedClient(bool force)
        {
            // A host has already started the coroutine from Update, so the RPC body skips it when
            // isServer.
            if (!isServer) StartCoroutine(LaserSequenceEnded(force));
        }

        [ClientRpc]
        private void countdownEnd()
        {
            this.countdown.currentTime = -1;
            this.countdown.timeUp = false;
        }

        [Server]
        private void CheckForAchievementSucceeded()
        {
            Debug.Log("Checking achievements");

            const string achievement = "LaserJumpDifficulty5";

            // Only a sequence of difficulty exactly 5 counts, and only players not flagged as hit
            // receive the achievement.
            if (LaserMinigameSquences[this.selectedSequence].difficulty != 5)
            {
                return;
            }

            var survivors = FindObjectsOfType<LaserHitted>().Where(a => !a.hitted_sync).ToArray();

            Debug.Log(survivors.Length + " players succeeded difficulty 5");

            foreach (LaserHitted laserHitted in survivors)
            {
                // The connection id is stored so the player can be looked up again later by that
                // id, once the lobby return code runs and 3 seconds have passed. Any exception,
                // including a missing player, is logged.
                var conid = laserHitted.connectionToClient.connectionId;

                LobbyOnReturnCodeExecution.OnReturnCodeExecution += () =>
                {
                    HelperFunction.Wait(3.0f, () =>
                    {
                        if (!NetworkServer.active)
                        {
                            Debug.Log("Inactive network server");
                            return;
                        }

                        var player = FindObjectsOfType<NetworkIdentity>().Where(a => a.connectionToClient?.connectionId == conid).FirstOrDefault();

                        try
                        {
                            player.gameObject.GetComponent<Achievement>().InitAchievementProcedure(achievement);
                        } catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                    });             
                };
            }
        }

        IEnumerator LaserSequenceEnded(bool earlyEnded = false)
        {
            if (isServer)
            {
                vulnerable = false;
            }

            // True when every player was hit before the countdown ended; only then does the
            // background music fade.
            if (earlyEnded)
            {
                BackgroundMusic.FadeOut(0);
            }

            foreach (Coroutine c in this.coroutinesToEnd)
            {
                this.StopCoroutine(c);
            }

            // On the server NetworkServer.Destroy removes the lasers on clients too; clients also
            // destroy their local copies.
            GameObject[] lasers = GameObject.FindGameObjectsWithTag("Laser");

            foreach(GameObject g in lasers)
            {
                if (isServer)
                {
                    NetworkServer.Destroy(g);
                }
                else
                {
                    Destroy(g);
                }
            }

            if (isServer)
            {
                CheckForAchievementSucceeded();
            }

            // Hides the divider lasers that InstantiateMapDividerLaser turned on.
            HorizontalLaser.SetActive(false);
            VerticalLaser.SetActive(false);

            //ende
            if (this.currentNumberOfPlayedSequence == this.totalNumberOfSequences)
            {
                // Final round: the leaderboard is written after 1 s and the end screen plays 5 s
                // later.
                yield return new WaitForSeconds(1);

                if (isServer)
                {
                    ApplyLeaderboardEntry();
                }
                yield return new WaitForSeconds(5);

                if (isServer)
                {
                    // The server runs the end screen locally, and the RPC runs it on clients other
                    // than the host.
                    _endGame();
                    endGame();
                }
            }
            else
            {
                // Intermission of about 10 s: the next sequence is picked at 4 s, players are
                // reset at 5 s, and lasers start at 10 s, which gives the new selectedSequence
                // time to sync before clients' InitLasers reads it.
                yield return new WaitForSeconds(4);


                if (isServer)
                {
                    //next Sequence
                    this.currentNumberOfPlayedSequence++;

                    // The last round draws from sequences of difficulty 5 or more, and the rounds
                    // before it from difficulties 2 to 4.
                    if (this.currentNumberOfPlayedSequence == this.totalNumberOfSequences)
                    {
                        this.selectedSequence = selectLaserSequence((c) => c.difficulty >= 5);
                    }
                    else
                    {
                        this.selectedSequence = selectLaserSequence((c) => c.difficulty > 1 && c.difficulty < 5);
                    }
                }

                yield return new WaitForSeconds(1);

                if (isServer)
                {
                    this.resetPlayer();
                    resetPlayersRPC();
                }

                yield return new WaitForSeconds(5);

                BackgroundMusic.Stop();

                InitLasers();
            }


        }

        [ClientRpc]
        private void endGame()
        {
            if (!isServer) _endGame();
        }

        private void _endGame()
        {
            Debug.Log("Minigame ended");

            BackgroundMusic.Stop();

            startAnimatiorComponent.Play("LaserMinigameAnimationEndScreen", 0);
        }

        [ClientRpc]
        private void resetPlayersRPC()
        {
            resetPlayer();
        }

        private void resetPlayer()
        {
          
            LaserHitted[] lhs = FindObjectsOfType<LaserHitted>();

            foreach (LaserHitted iter in lhs)
            {
                iter.Reset();
            }
        }

        [Server]
        public void ApplyLeaderboardEntry()
        {
            List<LobbyLeaderboard.PlayerPlacement> list = new List<LobbyLeaderboard.PlayerPlacement>();

            var listLaserHitted = FindObjectsOfType<LaserHitted>().ToList();

            listLaserHitted.Sort((a,b) => a.timeSurvived.CompareTo(b.timeSurvived));

            foreach(int c in listLaserHitted.Select(a => a.connectionToClient.connectionId))
            {
                list.Add(new LobbyLeaderboard.PlayerPlacement(1, c));
            }

            LobbyLeaderboard.instance.AddLeaderboardEntry(SceneManager.GetActiveScene(), list.ToArray());
        }

        /// <summary>
        /// Filled by JsonUtility, so JSON keys must match these field names exactly. Missing keys
        /// keep their default values, so an absent divider time of 0 means that divider laser is
        /// not shown.
        /// </summary>
        [Serializable]
        public class LaserMinigameSquence
        {
            public string name;
            public string creator;
            public string version;
            public float total_time;
            public int id;
            public int difficulty;
            public int map_divider_laser_horizontal;
            public int map_divider_laser_vertical;
            public Laser._LaserData[] lasers;
        }
    }
}
