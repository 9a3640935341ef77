/*
 * Fills one final leaderboard row: the placement as a number, the player name in upper case, and
 * the best lap and total time as time strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalLeaderboardRowElement : MonoBehaviour
{
    [SerializeField] Text place;
    [SerializeField] Text playerName;
    [SerializeField] Text bestLap;
    [SerializeField] Text totalTime;

    public void SetData(int placement, string p, float b, float t)
    {
        place.text = placement.ToString();
        playerName.text = p.ToUpper();
        bestLap.text = HelperFunction.FloatToTimeString(b);
        totalTime.text = HelperFunction.FloatToTimeString(t);
    }
}
