/*
 * Fills one car racing leaderboard row with a rank and a name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Multiplayer.Minigames.CarRacing
{
    public class LeaderboardRowElement : MonoBehaviour
    {
        [SerializeField] Text placement;
        [SerializeField] Text playerName;

        public void SetData(int placement, string playerName)
        {
            // For example, placement 3 shows as "3.".
            this.placement.text = placement.ToString() + ".";
            this.playerName.text = playerName.ToUpper();
        }
    }
}
