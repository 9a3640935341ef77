using System.Linq;
using Multiplayer.Lobby;
using Multiplayer.Lobby.Tournament;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : PlayTest
{
    /// <summary>
    /// Reads the game information text that the UI reference shows, where the game writes status
    /// and error messages.
    /// </summary>
    private static string Info => REFERENCE.UI.GameInformation.Text.text;

    /// <summary>
    /// Reads a Text component under the local player's name canvas by child name.
    /// </summary>
    private static string PlayerText(string name) => Find("LocalPlayer/PlayerCanvas/" + name).GetComponent<Text>().text;

    [Fact]
    public void CreatingALobbyConnectsAndSpawnsThePlayerWithItsModel()
    {
        LobbyClient player = EnterNewLobby();

        // The custom model arrives later than the player itself, so it is polled; the engine log
        // is the failure message.
        Assert.True(Run(5, () => player.CustomModel != null), string.Join("\n", Engine.Lines));
        Assert.Equal("Lobby", Engine.ActiveScene);
        Assert.Contains(player.transform.position, player.spawnPointPositions);
        Assert.Equal(player.transform, player.CustomModel.transform.parent);
        // The lobby code has five characters and is also placed on the clipboard.
        Assert.Equal(5, LobbyNetworkManager.lobbyData.code.Length);
        Assert.Equal(LobbyNetworkManager.lobbyData.code, Clipboard.instance.ReadClipboard());

        // The check follows a Run step, so that destruction done at the end of a frame has taken
        // effect before LocalPlayer is looked up.
        GroupPlayer.RemovePlayersByTag("LobbyPlayer");
        Run(0.1f);
        Assert.Null(GameObject.Find("LocalPlayer"));
    }

    [Fact]
    public void PickingACharacterInTheGalleryChangesTheModel()
    {
        LobbyClient player = EnterNewLobby();
        Click("CharacterButton");
        Run(1);
        // The gallery is expected to show two character images after opening.
        Assert.Equal(2, Object.FindObjectsOfType<ImageCharacterData>().Length);

        Click("REFERENCE/CharacterCanvas/ScrollRect/Container/PolyPeer #42");
        // Picking an entry must set the player's character number and cache that character's
        // model; the gallery closes afterwards.
        Assert.True(Run(5, () => player.CharacterDataLight?.number == 42 && REFERENCE.Characters.CachedModels.GetModel("QmPolyPeer0042Model") != null));
        Assert.Equal(42, CharacterData.currentSelectedCharacter.number);
        Assert.False(REFERENCE.UI.CharacterDisplay.open);
    }

    [Fact]
    public void InTheLobbyPlayersRenameReadyUpChooseChatAndStart()
    {
        LobbyClient player = EnterNewLobby();
        Run(1);
        Find("NameInput").GetComponent<InputField>().text = "Alice";
        Click("NameButton");
        Run(0.2f);
        // The name canvas shows the name upper-cased, while the static name keeps the casing
        // typed.
        Assert.Equal("ALICE", PlayerText("NameText"));
        Assert.Equal("Alice", LobbyClient.playerNameStatic);

        // Next shows "CAR RACING"; Previous goes back so the ready-up at the end starts
        // LaserJumping.
        Click("NextMinigameButton");
        Run(0.2f);
        Assert.Equal("CAR RACING", Find("MinigameName").GetComponent<Text>().text);
        Click("PreviousMinigameButton");
        Run(0.2f);

        // The first Return opens the chat input and the second sends "hello", which appears
        // prefixed with the name set above.
        Input.Press(KeyCode.Return);
        Run(0.1f);
        Find("ChatInput").GetComponent<InputField>().text = "hello";
        Input.Press(KeyCode.Return);
        Run(0.1f);
        Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "Alice: hello");
        // Text typed into a reopened chat must survive 11 seconds of idle time without being
        // cleared.
        Input.Press(KeyCode.Return);
        Run(0.1f);
        Find("ChatInput").GetComponent<InputField>().text = "still typing";
        Run(11);
        Assert.Equal("still typing", Find("ChatInput").GetComponent<InputField>().text);
        Input.Press(KeyCode.Return);
        Run(0.1f);
        // Thirty messages go through the chat command; the panel must then hold exactly 25
        // children.
        for (int i = 0; i < 30; i++)
        {
            LobbyChat.instance.CmdSendMessage("message " + i, "Alice");
            Run(0.05f);
        }
        Assert.Equal(25, Find("ChatPanel").transform.childCount);

        Click("ReadyButton");
        // With a single player, readying up starts the selected minigame.
        Assert.True(Run(2, () => Engine.ActiveScene == "LaserJumping"), string.Join("\n", Engine.Lines));
    }

    [Fact]
    public void ALobbyTakesPlayersUpToItsMaximum()
    {
        EnterNewLobby();
        // Adds maxplayers connections, ids 100 upward, straight to the server table and announces
        // each; the table must then hold exactly maxplayers entries, counting any the new lobby
        // already had.
        foreach (int id in Enumerable.Range(100, LobbyNetworkManager.maxplayers))
        {
            var conn = new Mirror.NetworkConnection { connectionId = id };
            Mirror.NetworkServer.connections[id] = conn;
            LobbyNetworkManager.instance.OnServerConnect(conn);
        }
        Assert.Equal(LobbyNetworkManager.maxplayers, Mirror.NetworkServer.connections.Count);
    }

    [Fact]
    public void AnInactiveTabUnreadiesThePlayer()
    {
        EnterNewLobby();
        Run(1);
        // Readies up directly, then the setTabInactive message must unready the player within 1.5
        // seconds.
        Find("LocalPlayer").GetComponent<LobbyClient>().readyUpPlayer();
        Run(0.2f);
        Assert.Equal("READY", PlayerText("ReadyText"));
        Send("REFERENCE", "setTabInactive");
        Run(1.5f);
        Assert.Equal("NOT READY", PlayerText("ReadyText"));
    }

    [Fact]
    public void EscapeMenuReturnsToTheMainMenuAndReimportsTheCharacter()
    {
        LobbyClient player = EnterNewLobby();
        // The reimport clears the character data at once; both model and data must then return.
        Run(3, () => player.CustomModel != null);
        Send("EscapeMenu", "ReimportCharacter");
        Run(0.2f);
        Assert.Null(player.CharacterDataLight);
        Assert.True(Run(3, () => player.CustomModel != null && player.CharacterDataLight != null));

        // P followed by the main menu button leaves the lobby: the scene is MainMenu, the server
        // stops and the static player list is emptied. Creating again must spawn a new local
        // player.
        Input.Press(KeyCode.P);
        Run(0.1f);
        Click("MainMenuButton");
        Run(0.2f);
        Assert.Equal("MainMenu", Engine.ActiveScene);
        Assert.False(Mirror.NetworkServer.active);
        Assert.Empty(LobbyNetworkManager.PLAYERS);

        Click("CreateButton");
        Assert.True(Run(10, () => GameObject.Find("LocalPlayer") != null));
    }

    [Fact]
    public void ATournamentLobbyAsksForADepositBeforeItStarts()
    {
        LobbyClient player = EnterNewLobby(true);
        Assert.True(Run(2, () => PlayerText("TournamentText") == "ADA DEPOSIT REQUIRED"));
        Assert.StartsWith("t-", LobbyTournament.TournamentLobbyId);

        player.TournamentPayIn();
        Assert.True(Run(2, () => PlayerText("TournamentText") == "AWAITING CONFIRMATION"));
        player.readyUpPlayer();
        Assert.True(Run(2, () => Info == "All players must pay in to start the tournament"));
        Assert.Equal("Lobby", Engine.ActiveScene);

        Input.Press(KeyCode.P);
        Run(0.1f);
        Click("MainMenuButton");
        Run(0.2f);
        // A plain lobby made afterwards must not inherit the tournament flag or show the
        // tournament text.
        EnterNewLobby();
        Run(1);
        Assert.False(LobbyNetworkManager.instance.isTournament);
        Assert.Null(GameObject.Find("TournamentText"));

        // Quitting must clear the tournament lobby id; the loop sleeps 5 ms and steps one 0.05 s
        // frame per round, giving up after 200 rounds, about one second of real sleep.
        Application.Quit();
        for (int i = 0; i < 200 && LobbyTournament.TournamentLobbyId != null; i++)
        {
            System.Threading.Thread.Sleep(5);
            Engine.Frame(0.05f);
        }
        Assert.Null(LobbyTournament.TournamentLobbyId);
    }
}
