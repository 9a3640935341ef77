using System.Linq;
using Multiplayer.Lobby;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : PlayTest
{
    private static string Info => REFERENCE.UI.GameInformation.Text.text;

    [Fact]
    public void WalletLoadsCharactersAndPreloadsTheFirstModel()
    {
        // An empty wallet array yields the no-characters message rather than an error.
        Send("REFERENCE", "LoadAllCharactersFromWallet", "[]");
        Assert.Equal("No polypeers found on your current nami account", Info);

        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        Assert.Equal("Loaded 2 characters from Nami", Info);
        // The first character's model is cached but left inactive until needed.
        Assert.True(Run(5, () => REFERENCE.Characters.CachedModels.GetModel("QmPolyPeer0017Model") != null), string.Join("\n", Engine.Lines));
        Assert.False(REFERENCE.Characters.CachedModels.GetModel("QmPolyPeer0017Model").activeSelf);
    }

    [Fact]
    public void JoiningByCodeFindsTheLobbyOrSaysItIsUnknown()
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        JSON.LobbyServer created = null;
        LobbyNetworkManager.CreateLobbyServer(null, false, lobby => created = lobby, error => { });
        Run(1, () => created != null);

        Find("LobbyCode").GetComponent<InputField>().text = "ZZZZZ";
        Click("JoinButton");
        // An unknown code reports "Lobby ZZZZZ not found" and stays on the menu; the known code
        // switches to Lobby with the port the server returned.
        Assert.True(Run(2, () => Info == "Lobby ZZZZZ not found"), Info);

        Find("LobbyCode").GetComponent<InputField>().text = created.code;
        Click("JoinButton");
        Assert.True(Run(3, () => Engine.ActiveScene == "Lobby"));
        Assert.Equal(created.port, LobbyNetworkManager.port);
    }

    [Fact]
    public void OnLocalhostJoiningGoesToTheLocalServer()
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        // With a localhost page address, joining with no code entered goes to port 7777 and lobby
        // code "ACCAJ".
        Application.absoluteURL = "http://localhost:8080/index.html";
        Click("JoinButton");
        Run(1);
        Assert.Equal("Lobby", Engine.ActiveScene);
        Assert.Equal(7777, LobbyNetworkManager.port);
        Assert.Equal("ACCAJ", LobbyNetworkManager.lobbyData.code);
    }

    [Fact]
    public void LobbyListShowsOpenLobbiesAndARowJoinsOne()
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        JSON.LobbyServer created = null;
        LobbyNetworkManager.CreateLobbyServer(null, false, lobby => created = lobby, error => { });
        Run(1, () => created != null);
        // Fetches the server list directly rather than waiting for a timer; the statistics text
        // must then report one running instance.
        Object.FindObjectOfType<LobbyServerInitHttpRequest>().fetchServerList();
        Run(1);
        Assert.True(Run(1, () => Find("ServerStatistics").GetComponent<Text>().text.Contains("Running instances - 1")), string.Join("\n", Engine.Lines));

        Click("LobbyListButton");
        LobbyListRow row = Object.FindObjectOfType<LobbyListRow>();
        // A row's children are, in order, the lobby code, the location text and the join button.
        Assert.Equal(created.code, row.transform.GetChild(0).GetComponent<Text>().text);
        Assert.Equal("GERMANY - EU", row.transform.GetChild(1).GetComponent<Text>().text);
        row.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.True(Run(3, () => Engine.ActiveScene == "Lobby"));
        Assert.Equal(created.code, LobbyNetworkManager.lobbyData.code);
    }

    [Fact]
    public void CodeFieldTakesOnlyCapitalsAndPastesALobbyCode()
    {
        var field = Find("LobbyCode").GetComponent<InputField>();
        field.text = "ab-12CD!";
        // Lower-case letters, digits and symbols are dropped rather than upper-cased, so only "CD"
        // stays.
        Assert.Equal("CD", field.text);

        // A five-capital clipboard value is pasted into the field on the next frame and the
        // clipboard is then emptied.
        Clipboard.instance.SetClipboard("QWERT");
        Run(0.1f);
        Assert.Equal("QWERT", field.text);
        Assert.Equal("", Clipboard.instance.ReadClipboard());

        Send("REFERENCE", "SetLobbyClientName", "Bob");
        // The overlong name is rejected and the earlier name "Bob" stays.
        Send("REFERENCE", "SetLobbyClientName", "A name far too long");
        Assert.Equal("Bob", LobbyClient.playerNameStatic);
    }
}
