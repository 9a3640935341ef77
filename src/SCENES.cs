/*
 * Scene name constants; each value must match the scene's name in the build settings exactly for
 * SceneManager.LoadScene to find it.
 */
using UnityEngine;

public class SCENES : MonoBehaviour
{
    public const string MAIN_MENU = "MainMenu";
    public const string MULTIPLAYER_TEST = "MultiplayerTest";
    public const string TORRERA_MARKETPLACE_TEST = "TorreRaMarketplace";
    public const string LOBBY = "Lobby";
    public const string LOBBY_RUNNING = "LobbyRunning";
    public const string MINIGAME_LASER_JUMPING = "LaserJumping";
    public const string MINIGAME_CAR_RACING = "CarRacing";
}
