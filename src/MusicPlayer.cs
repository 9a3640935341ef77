/*
 * Starts the music on its object when the game says so rather than on load.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public void ManualStart()
    {
        GetComponent<AudioSource>().Play();
    }
}
