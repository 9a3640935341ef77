/*
 * Holds the CharacterData that CharacterDisplay attaches to each gallery image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageCharacterData : MonoBehaviour
{
    public CharacterData characterData;
}
