/*
 * A singleton panel that copies a Minigame's name, description, player limits, controls and
 * preview image into its UI fields, upper-casing the free text.
 */
using Multiplayer.Minigames;
using UnityEngine;
using UnityEngine.UI;

namespace Multiplayer.Lobby
{
    public class LobbyMinigameUI : MonoBehaviour
    {
        [SerializeField] private Text minigameNameText;
        [SerializeField] private Text minigameDescriptionText;
        [SerializeField] private Text minigameMinPlayerText;
        [SerializeField] private Text minigameMaxPlayerTest;
        [SerializeField] private Text minigameControlsText;
        [SerializeField] private RawImage minigameImage;
        public static LobbyMinigameUI instance { get; private set; }

        private void Awake()
        {
            // Set in Awake; if several instances exist, the last one to wake wins.
            instance = this;
        }

        public void SetMinigameInfo(Minigame minigame)
        {
            minigameNameText.text = minigame.minigameName.ToUpper();
            minigameDescriptionText.text = minigame.description.ToUpper();
            // The label puts the number under its heading, e.g. "Min\n2".
            minigameMinPlayerText.text = "Min\n" + minigame.minPlayer.ToString();
            minigameMaxPlayerTest.text = "Max\n" + minigame.maxPlayer.ToString();
            minigameImage.texture = minigame.image;
            // Resets the tint to white so the texture appears in its own colours.
            minigameImage.color = Color.white;
            minigameControlsText.text = "CONTROLS:   " + minigame.controls.ToUpper();
        }
    }
}
