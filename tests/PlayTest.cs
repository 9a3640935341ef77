using System;
using System.IO;
using System.Linq;
using Multiplayer.Lobby;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebServers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test that plays the game from a fresh start: the stand-in web servers on a free port of
/// 127.0.0.1, the host's scenes, the main menu loaded, frames of 50 ms run as fast as they go.
/// </summary>
public abstract class PlayTest : IDisposable
{
    public const string Wallet = "[{\"AssetName\":\"PolyPeer #17\",\"FullAsset\":\"polypeer0017\",\"ZipHash\":\"QmPolyPeer0017Model\",\"ImageHash\":\"QmPolyPeer0017Image\",\"number\":17}," +
        "{\"AssetName\":\"PolyPeer #42\",\"FullAsset\":\"polypeer0042\",\"ZipHash\":\"QmPolyPeer0042Model\",\"ImageHash\":\"QmPolyPeer0042Image\",\"number\":42}]";

    protected readonly StandInServers servers;

    protected PlayTest(RuntimePlatform platform = RuntimePlatform.WebGLPlayer)
    {
        servers = StandInServers.Start(Path.Combine(AppContext.BaseDirectory, "settings.json"), 0);
        Environment.SetEnvironmentVariable("GAME_WEB_STANDIN", "http://127.0.0.1:" + servers.Port);
        Engine.Reset();
        Engine.Echo = System.Environment.GetEnvironmentVariable("ECHO") != null;
        Engine.Init();
        DuplicateObjectCheck.alreadyInstantiated = false;
        LobbyNetworkManager.PLAYERS.Clear();
        LobbyNetworkManager.lobbyData = null;
        LobbyClient.playerNameStatic = null;
        LobbyClient.staticSelectedSpawnPoint = -1;
        ChromeTabActiveChecker.tabIsActive = true;
        typeof(LobbyClient).GetField("staticSpawnPoints", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        CharacterData.currentSelectedCharacter = null;
        Application.platform = platform;
        Application.absoluteURL = "https://play.polypeers.example/";
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Game_Data");
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(SCENES.MAIN_MENU);
        Run(0.1f);
    }

    /// <summary>Runs frames for the seconds given, or until the condition holds; says whether it held.</summary>
    protected static bool Run(float seconds, Func<bool> until = null) => Engine.RunUntil(until ?? (() => false), seconds, 0.05f);

    protected static GameObject Find(string path) => Host.Commands.Find(path);

    protected static void Send(string path, string method, string argument = null) => Find(path).SendMessage(method, argument);

    protected static void Click(string path) => Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    protected static bool Logged(string text) => Engine.Lines.Any(l => l.Contains(text));

    /// <summary>Loads the wallet, creates a lobby and runs until the local player stands in it.</summary>
    protected static LobbyClient EnterNewLobby(bool tournament = false)
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        Find("TournamentToggle").GetComponent<UnityEngine.UI.Toggle>().isOn = tournament;
        Click("CreateButton");
        Assert.True(Run(10, () => GameObject.Find("LocalPlayer") != null), string.Join("\n", Engine.Lines));
        return GameObject.Find("LocalPlayer").GetComponent<LobbyClient>();
    }

    public void Dispose() => servers.Stop();
}
