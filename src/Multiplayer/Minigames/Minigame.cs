/*
 * Holds a minigame's inspector data: scene, name, description, image, the minPlayer to maxPlayer
 * range and controls text.
 */
using UnityEngine;

namespace Multiplayer.Minigames
{
    public class Minigame : MonoBehaviour
    {
        [SerializeField] public string scene;
        [SerializeField] public string minigameName;
        [SerializeField] public string description;
        [SerializeField] public Texture2D image;
        [SerializeField] public int minPlayer;
        [SerializeField] public int maxPlayer;
        [SerializeField] public string controls;
    }
}
