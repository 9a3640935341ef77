/*
 * Fills one laser minigame leaderboard row with rank, upper-cased name and a time formatted by
 * HelperFunction.FloatToTimeString.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Multiplayer.Minigames.LaserJumping
{
    public class LaserMinigameLeaderboardRow : MonoBehaviour
    {
        [SerializeField] Text placement;
        [SerializeField] Text playerName;
        [SerializeField] Text time;

        void Start()
        {

        }
        void Update()
        {

        }

        public void setData(string _placement, string _name, float _time)
        {
            placement.text = _placement;
            playerName.text = _name.ToUpper();

            time.text = HelperFunction.FloatToTimeString(_time);
        }
    }
}
