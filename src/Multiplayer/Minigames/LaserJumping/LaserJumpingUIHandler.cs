/*
 * Shows the laser minigame leaderboard while Tab is held or while forceRender has switched it on,
 * and rebuilds it in every frame it is visible. Each rebuild reads the current sequence's
 * difficulty, round, name and creator from LaserMinigame. It then gathers every connected player's
 * name and synced survival time and lists the players from longest to shortest survival.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Multiplayer.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Multiplayer.Minigames.LaserJumping
{
    public class LaserJumpingUIHandler : MonoBehaviour
    {
        public static LaserJumpingUIHandler instance; // singleton
        [SerializeField] public GameObject leaderboard;

        [SerializeField] public GameObject leaderboardRowPrefab;

        [SerializeField] private Transform leaderboardRowParent;

        [SerializeField] private Text sequenceDifficulty;
        [SerializeField] private Text sequenceRound;
        [SerializeField] private Text sequenceInfo;

        [SerializeField] private bool render = false;

        [SerializeField] private LaserMinigame laserMinigame;

        private void Start()
        {
            // Assigned in Start, so instance is null until this object starts, and the last
            // handler to start replaces earlier ones.
            instance = this;
            leaderboard.SetActive(false);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                leaderboard.SetActive(true);
            }

            if (Input.GetKeyUp(KeyCode.Tab))
            {
                leaderboard.SetActive(false);
            }

            // A forced render overrides a Tab release in the same frame.
            if (render)
                leaderboard.SetActive(true);

            if (leaderboard.activeSelf)
                renderLeaderboard();
        }


        public void forceRender(bool r = true)
        {
            // Passing false also hides the leaderboard while Tab is held; the next Tab press shows
            // it again.
            render = r;
            leaderboard.SetActive(r);
        }

        private void renderLeaderboard()
        {
            var currentSequence = laserMinigame.LaserMinigameSquences[laserMinigame.selectedSequence];
            var currentDiff = currentSequence.difficulty; // current sequence diff
            // Max throws on an empty sequence list.
            var maxDiff =
                laserMinigame.LaserMinigameSquences.Select(r => r.difficulty)
                    .Max();
            sequenceDifficulty.text = $"DIFFICULTY {currentDiff}/{maxDiff}";
            sequenceRound.text = $"ROUND {laserMinigame.currentNumberOfPlayedSequence}/{laserMinigame.totalNumberOfSequences}";
            sequenceInfo.text = "Sequence " + currentSequence.name + " made by " + currentSequence.creator;
            // Old rows are destroyed and rebuilt every frame; Destroy takes effect at the end of
            // the frame.
            foreach (Transform child in leaderboardRowParent)
                Destroy(child.gameObject);


            var list = new List<Tuple<string, float>>();
            foreach (var playerList in LobbyNetworkManager.GetAllConnectedPlayerGameObjects())
            {
                // A player missing LobbyClient or LaserHitted is logged and left out of the table.
                try
                {
                    var name = playerList.GetComponent<LobbyClient>().playerName;
                    var time = playerList.GetComponent<LaserHitted>().timeSurvived;


                    list.Add(new Tuple<string, float>(name, time));
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            // Sorted in descending order of time: survivals of 30, 12.5 and 7 seconds get ranks 1,
            // 2 and 3.
            list.Sort((t1, t2) => t2.Item2.CompareTo(t1.Item2)); // sorting based on time alive
            // Ranks start at 1 and follow list order, so tied times still get different ranks.
            var i = 1;
            foreach (var item in list)
            {
                var playerScoreRow =
                    Instantiate<GameObject>(leaderboardRowPrefab, leaderboardRowParent);
                playerScoreRow
                    .GetComponent<LaserMinigameLeaderboardRow>().setData(
                        (i).ToString(),
                        item.Item1, item.Item2);
                i++;
            }
        }
    }
}
