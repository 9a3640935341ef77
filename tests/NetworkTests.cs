using System.IO;
using System.Linq;
using Multiplayer.Lobby;
using Multiplayer.Lobby.Tournament;
using Multiplayer.Minigames.LaserJumping;
using StandIn;
using UnityEngine;
using WebServers;
using Xunit;

public class NetworkTests : PlayTest
{
    private static string Info => REFERENCE.UI.GameInformation.Text.text;

    [Fact]
    public void WaitAndIntervalRunOnTheFrameLoop()
    {
        bool done = false;
        int calls = 0;
        // Interval fires once at once, so calls is 1 before any Run; after 1.1 seconds it has
        // fired at 0, 0.5 and 1.0, giving 3, and Wait fired between 0.9 and 1.1 seconds.
        HelperFunction.Wait(1f, () => done = true);
        Coroutine interval = HelperFunction.Interval(0.5f, () => calls++);
        Assert.Equal(1, calls);
        Run(0.9f);
        Assert.False(done);
        Run(0.2f);
        Assert.True(done);
        Assert.Equal(3, calls);
        // Interval runs as a coroutine on Networking.instance, so stopping it there ends further
        // calls.
        Networking.instance.StopCoroutine(interval);
        Run(1);
        Assert.Equal(3, calls);
    }

    [Fact]
    public void TheReferenceHandsOutTheNetworkManagerItWasGiven()
    {
        // The duplicate flag is reset so the new REFERENCE is not treated as a second copy; the
        // object stays inactive while the private manager field is set, because Unity defers Awake
        // on an inactive object until it is activated.
        DuplicateObjectCheck.alreadyInstantiated = false;
        var manager = new GameObject("NetworkManager").AddComponent<Mirror.NetworkManager>();
        var reference = new GameObject("REFERENCE");
        reference.SetActive(false);
        Engine.Set(reference.AddComponent<REFERENCE>(), "_NetworkManager", manager);
        reference.SetActive(true);
        Assert.Same(manager, REFERENCE.Network.NetworkManager);
    }

    [Fact]
    public void AModelThatNoGatewayHasWalksTheWholeChain()
    {
        bool loaded = false;
        // For a model no gateway serves, the callback never fires; six gateway errors are logged
        // and the last names Ipfs2ReadGateway, the end of the chain.
        Networking.DownloadModel("QmNoSuchModel", obj => loaded = true);
        Run(3);
        Assert.False(loaded);
        string[] retries = Engine.Lines.Where(l => l.StartsWith("error in gateway")).ToArray();
        Assert.Equal(6, retries.Length);
        Assert.Equal("error in gateway " + Networking.Ipfs2ReadGateway + " - trying new gateway -", retries.Last());
    }

    [Fact]
    public void FetchAsyncSendsMethodsOtherThanGetAndPost()
    {
        var answer = Networking.FetchAsync("https://gameserver.example:9000/location", "DELETE");
        Assert.True(Run(2, () => answer.IsCompleted));
        Assert.Contains("No route DELETE /location", answer.Result.text);
    }

    [Fact]
    public void ARequestAwaitedAfterItFinishedGoesOn()
    {
        // The request has already finished when awaited; awaiting it must still complete the task
        // successfully.
        UnityEngine.Networking.UnityWebRequestAsyncOperation sent = UnityEngine.Networking.UnityWebRequest.Get("https://gameserver.example:9000/location").SendWebRequest();
        Assert.True(Run(2, () => sent.isDone));
        async System.Threading.Tasks.Task Await() => await sent;
        Assert.True(Await().IsCompletedSuccessfully);
    }

    [Fact]
    public void TheUnloaderFreesSharedAllocationsWithTheLastCopy()
    {
        var texture = new Texture2D(1, 1);
        var first = new GameObject("Model").AddComponent<TriLibCore.AssetUnloader>();
        first.Allocations = new System.Collections.Generic.List<Object> { texture };
        first.Id = TriLibCore.AssetUnloader.GetNextId();
        // Instantiate copies Id and the allocation list, so both objects share the texture;
        // destroying the copy keeps it and destroying the last one frees it, which Unity's null
        // comparison on destroyed objects shows.
        var copy = Object.Instantiate(first.gameObject).GetComponent<TriLibCore.AssetUnloader>();
        Run(0.1f);

        Object.Destroy(copy.gameObject);
        Run(0.1f);
        Assert.True(texture != null);
        Object.Destroy(first.gameObject);
        Run(0.1f);
        Assert.True(texture == null);
    }

    [Fact]
    public void MasterServerCreatesFindsAndMarksLobbiesInGame()
    {
        JSON.LobbyServer created = null, found = null;
        string error = null;
        // The United States priority picks the US host, and the tournament flag asked for comes
        // back set.
        LobbyNetworkManager.CreateLobbyServer(new[] { new JSON.LobbyPriority("country", "United States") }, true, lobby => created = lobby, e => error = e);
        Run(1, () => created != null);
        Assert.Equal("server-us.lobbyhost.example", created.host);
        Assert.True(created.isTournament);

        // The known code returns the same port; the unknown one reaches the error callback with
        // its code in the message.
        LobbyNetworkManager.GetLobbyServer(created.code, lobby => found = lobby, e => error = e);
        LobbyNetworkManager.GetLobbyServer("NOPE1", lobby => { }, e => error = e);
        Run(1, () => found != null && error != null);
        Assert.Equal(created.port, found.port);
        Assert.Equal("Lobby NOPE1 not found", error);

        // Starts a LobbyNetworkManager server over an empty Lobby scene and a cleared connection
        // table, then marks the created lobby in game; the refreshed list must show its code under
        // ingame.
        Engine.RegisterScene("Lobby", () => { });
        Mirror.NetworkServer.connections.Clear();
        new GameObject("Server").AddComponent<LobbyNetworkManager>().gameObject.AddComponent<Mirror.SimpleWeb.SimpleWebTransport>();
        Object.FindObjectOfType<LobbyNetworkManager>().StartServer();
        LobbyNetworkManager.SetLobbyIngame(created.code, "true");
        var request = Object.FindObjectOfType<LobbyServerInitHttpRequest>();
        request.fetchServerList();
        Run(1);
        Assert.Contains(created.code, LobbyServerInitHttpRequest.serverList.servers.SelectMany(s => s.ingame));
    }

    [Fact]
    public void AchievementsAreCheckedAndSubmittedWithTheServerKeyOnly()
    {
        LobbyClient player = EnterNewLobby();
        // Selects the second owned character; the submissions below use number 42.
        CharacterData.currentSelectedCharacter = new CharacterData._CharacterDataLight(REFERENCE.Characters.MyCharacters[1]);
        var achievement = player.GetComponent<Achievement>();
        // The real key is saved and restored later because it is static and would leak into other
        // tests.
        string key = ServerSecrets.AchievementSecretKey;
        ServerSecrets.AchievementSecretKey = "wrong";
        // Two achievement starts with a wrong key add only one extern-call log line, so only one
        // transaction is requested; its submission fails with the invalid key message.
        int transactionsAsked = Engine.Lines.Count(l => l.Contains("Cannot trigger extern function"));
        achievement.InitAchievementProcedure("LaserJumpDifficulty5");
        achievement.InitAchievementProcedure("BabyRacerLapTime");
        Run(1);
        Assert.Equal(transactionsAsked + 1, Engine.Lines.Count(l => l.Contains("Cannot trigger extern function")));
        Send("LocalPlayer", "OnSignedTx", "{\"signedTx\":\"84a400\",\"number\":42}");
        Assert.True(Run(1, () => Info == "Error: invalid secret key"), Info);

        ServerSecrets.AchievementSecretKey = key;
        achievement.InitAchievementProcedure("LaserJumpDifficulty5");
        Run(1);
        Send("LocalPlayer", "OnSignedTx", "{\"signedTx\":\"84a400\",\"number\":42}");
        Assert.True(Run(1, () => Info == "Achievement successfully minted"), Info);
        // After a success, another transaction for the same number is refused with a log line and
        // the shown message stays unchanged.
        Send("LocalPlayer", "OnSignedTx", "{\"signedTx\":\"84a401\",\"number\":42}");
        Assert.True(Logged("Client tried to submit without succeeding"));
        Run(1);
        Assert.Equal("Achievement successfully minted", Info);
    }

    [Fact]
    public void ATournamentResultPaysTheWinnerOnlyOnceTheDepositArrived()
    {
        EnterNewLobby(true);
        Run(1, () => LobbyTournament.TournamentLobbyId != null);
        var winner = new[] { new LobbyLeaderboard.PlayerPlacement(1, Mirror.NetworkClient.connection.connectionId) };
        LobbyLeaderboard.instance.AddLeaderboardEntry("LaserJumping", winner);
        Assert.True(Run(1, () => Info == "No deposit received for this tournament"), Info);

        // With deposits counted, the same entry is paid and reported for the winner's connection
        // id; finally resets the static flag even if the assert fails.
        StandInServers.DepositsReceived = true;
        try
        {
            LobbyLeaderboard.instance.AddLeaderboardEntry("LaserJumping", winner);
            Assert.True(Run(1, () => Info == "Rewards withdrawn by Player " + winner[0].conId), Info);
        }
        finally
        {
            StandInServers.DepositsReceived = false;
        }
    }

    [Fact]
    public void SequenceFilesCoverEveryDifficultyBandWithValidLasers()
    {
        // Reads every sequence JSON under the test output folder and needs at least one per band:
        // difficulty up to 1, strictly between 1 and 5, and exactly 5.
        string folder = Path.Combine(System.AppContext.BaseDirectory, "src", "Multiplayer", "Minigames", "LaserJumping", "Sequences");
        LaserMinigame.LaserMinigameSquence[] sequences = Directory.GetFiles(folder, "*.json")
            .Select(f => JsonUtility.FromJson<LaserMinigame.LaserMinigameSquence>(File.ReadAllText(f))).ToArray();
        Assert.Contains(sequences, s => s.difficulty <= 1);
        Assert.Contains(sequences, s => s.difficulty > 1 && s.difficulty < 5);
        Assert.Contains(sequences, s => s.difficulty == 5);
        foreach (Laser._LaserData laser in sequences.SelectMany(s => s.lasers))
        {
            // Each laser's spawn from and to must give a non-zero first direction, and no "Invalid
            // Tuple" line may be logged.
            Assert.NotEqual(Vector3.zero, LaserMinigame.GetTupleOfPossibleLaserMovingDirections(laser.spawn.from, laser.spawn.to).Item1);
        }
        Assert.DoesNotContain(Engine.Lines, l => l.Contains("Invalid Tuple"));
    }
}

public class DedicatedServerTests : PlayTest
{
    public DedicatedServerTests() : base(RuntimePlatform.LinuxPlayer)
    {
    }

    [Fact]
    public void TheServerSwitchesToTheLobbyStartsAndQuitsWhenEmpty()
    {
        Run(1);
        Assert.Equal("Lobby", Engine.ActiveScene);
        Assert.True(Mirror.NetworkServer.active);
        Assert.False(Mirror.NetworkClient.active);
        Assert.Contains(Engine.Lines, l => l.StartsWith("Started server at ws://"));
        Assert.True(Run(130, () => Engine.QuitRequested));
        Assert.True(Logged("Checking for auto close server with (0, 0)  active players"));
    }
}
