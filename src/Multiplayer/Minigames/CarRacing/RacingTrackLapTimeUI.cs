/*
 * Client HUD for the race. It shows the countdown text pushed by the handler's hook, plus the
 * local car's total time and lap counter. A live leaderboard is rebuilt every 0.2 seconds from the
 * handler's playerOrder. After the local car finishes, that board is replaced by the final board,
 * rebuilt every frame from finished cars ordered by total time. The local lap tracker is looked up
 * half a second after Start; until then Update skips the time and lap fields.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace Multiplayer.Minigames.CarRacing
{
    public class RacingTrackLapTimeUI : MonoBehaviour
    {

        [SerializeField]
        private Text lapTimeText;
        [SerializeField]
        private Text lapCounterText;
        GameObject localGameObject;
        RacingTrackLap racingTrackLapScript;

        [SerializeField]
        private GameObject leaderboard;
        [SerializeField]
        private GameObject finalLeaderboard;

        [SerializeField]
        private GameObject leaderboardRowPrefab;

        [SerializeField]
        private GameObject finalLeaderboardRowPrefab;

        public static RacingTrackLapTimeUI instance { get; private set; }

        [SerializeField]
        private Text startCountdownText;
        private void Awake()
        {
            instance = this;
        }

        void Start()
        {
            StartCoroutine(LateStart());
            StartCoroutine(Loop());
        }

        /// <summary>
        /// Runs for the lifetime of the component, refreshing the live board five times per second.
        /// </summary>
        IEnumerator Loop()
        {
            while (true)
            {
                yield return new WaitForSeconds(.2f);
                UpdateLeaderboard();
            }
        }

        void UpdateLeaderboard()
        {
            // Once the final board is activated the live board is hidden, so this stops rebuilding
            // it.
            if (!NetworkClient.active || !leaderboard.activeSelf)
                return;

            List<string> orderRev = RacingTrackGameHandler.instance.playerOrder;


            // All rows are removed and recreated each refresh; Destroy takes effect at the end of
            // the frame.
            foreach (Transform oldt in leaderboard.transform)
            {
                Destroy(oldt.gameObject);
            }

            int rank = 1;
            foreach (string netID in orderRev)
            {
                // Rank follows position in playerOrder; each netId string is resolved to a player
                // object to read its name.
                GameObject po = Lobby.LobbyNetworkManager.FindPlayerObjectByNetIdOnClient(netID);
                var row = Instantiate(leaderboardRowPrefab, leaderboard.transform);
                var lb = row.GetComponent<LeaderboardRowElement>();
                lb.SetData(rank, po.GetComponent<Lobby.LobbyClient>()?.playerName);
                rank++;
            }
        }

        IEnumerator LateStart()
        {
            yield return new WaitForSeconds(.5f);
            // If no local player exists by then, both fields stay null and Update skips the HUD
            // fields.
            localGameObject = NetworkClient.localPlayer?.gameObject;
            racingTrackLapScript = localGameObject?.GetComponent<RacingTrackLap>();
        }
        void Update()
        {
            if (finalLeaderboard.activeSelf)
                RenderFinalLeaderboard();

            if (localGameObject == null || !NetworkClient.active)
                return;

            int lapsDone = racingTrackLapScript.lapsDone;
            lapTimeText.text = HelperFunction.FloatToTimeString(racingTrackLapScript.totalTime);

            // After the final lap, lapsDone + 1 is 4, above 3, so the counter keeps showing "LAP
            // 3/3".
            if (lapsDone + 1 <= RacingTrackGameHandler.lapsRequired)
                lapCounterText.text = $"LAP {lapsDone + 1}/{RacingTrackGameHandler.lapsRequired}";
        }

        /// <summary>
        /// Maps the synced counter to text: 5 to 9 say "Prepare for race", 3 to 1 show digits, 0
        /// shows "Go!", and 4, -1 and any other value clear it.
        /// </summary>
        public void SetStartCountdownText(int countdown)
        {
            print(countdown);
            string text = "";
            switch (countdown)
            {
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    text = "Prepare for race";
                    break;
                case 4:
                    text = "";
                    break;
                case 3:
                    text = "3";
                    break;
                case 2:
                    text = "2";
                    break;
                case 1:
                    text = "1";
                    break;
                case 0:
                    text = "Go!";
                    break;
                case -1:
                    text = "";
                    break;
                default:
                    text = "";
                    break;
            }
            startCountdownText.text = text.ToUpper();
        }

        public void SetStartCountdownText(string text)
        {
            startCountdownText.text = text.ToUpper();
        }

        public void ActivateFinalLeaderboard()
        {
            this.leaderboard.SetActive(false);
            this.finalLeaderboard.SetActive(true);
        }

        void RenderFinalLeaderboard()
        {
            foreach (Transform oldt in finalLeaderboard.transform)
            {
                // Children whose tag contains "HelperObject" are kept; every other row is rebuilt.
                if (!oldt.gameObject.tag.Contains("HelperObject"))
                    Destroy(oldt.gameObject);
            }

            List<RacingTrackLap> laps = RacingTrackLap.FindObjectsOfType<RacingTrackLap>().Where(x => x.lapsDone >= RacingTrackGameHandler.lapsRequired).OrderBy(x => x.totalTime).ToList();

            int rank = 1;
            foreach (RacingTrackLap lap in laps)
            {
                var row = Instantiate(finalLeaderboardRowPrefab, finalLeaderboard.transform);
                var lb = row.GetComponent<FinalLeaderboardRowElement>();
                // Each row gets rank, player name (null if the car has no LobbyClient), best lap
                // and total time.
                lb.SetData(rank, lap.GetComponent<Lobby.LobbyClient>()?.playerName, lap.bestLapTime, lap.totalTime);
                rank++;
            }
        }
    }
}
