using System;
using System.IO;
using Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebServers;
using Xunit;

public class SceneTests : PlayTest
{
    [Fact]
    public void MarketplaceBoardsShowTheListingsAndTheBuyPromptNearABoard()
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        Click("MarketplaceButton");
        Assert.True(Run(10, () => GameObject.Find("LocalPlayer") != null), string.Join("\n", Engine.Lines));
        Text cheapest = Find("LowPrice/CybeLorHolder1/CybeLorCanvas/PriceText").GetComponent<Text>();
        // Prices arrive only after the listings are fetched, so the test waits for non-empty text
        // before comparing.
        Assert.True(Run(5, () => cheapest.text != ""), string.Join("\n", Engine.Lines));
        Assert.Equal("2", cheapest.text);
        Assert.Equal("1,2M", Find("HighPrice/CybeLorHolder1/CybeLorCanvas/PriceText").GetComponent<Text>().text);
        Assert.True(Run(2, () => Find("LowPrice/CybeLorHolder1/CybeLorCanvas/CybeLorImage").GetComponent<RawImage>().texture != null));

        // Holding the axis walks the player forward until the buy prompt appears near a board. The
        // axis is zeroed before the assertion so a failure does not leave it held.
        Input.SetAxis("Vertical", 1);
        bool near = Run(3, () => GameObject.Find("BuyInfoText") != null);
        Input.SetAxis("Vertical", 0);
        Assert.True(near, string.Join("\n", Engine.Lines));
        Assert.Equal("CYBELOR #17 - 2", Find("TorreRaUICanvas/BuyInfoText").GetComponent<Text>().text);
    }

    [Fact]
    public void MarketplaceBoardsFillWithoutAFirstMintedListingAndForABudWithoutMetadata()
    {
        // A second server with its own listings file supplies this test's data. The next test's
        // constructor points the environment variable back at its own server.
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "settings.json"), Path.Combine(folder, "settings.json"));
        File.WriteAllText(Path.Combine(folder, "listings.json"), "[{\"budId\":\"5\",\"amount\":1000000},{\"budId\":\"17\",\"amount\":2000000},{\"budId\":\"104\",\"amount\":5500000}]");
        StandInServers listings = StandInServers.Start(Path.Combine(folder, "settings.json"), 0);
        Environment.SetEnvironmentVariable("GAME_WEB_STANDIN", "http://127.0.0.1:" + listings.Port);
        try
        {
            Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
            Click("MarketplaceButton");
            Assert.True(Run(10, () => GameObject.Find("LocalPlayer") != null && Logged("Fetched listings")), string.Join("\n", Engine.Lines));
            // Gives the boards half a second to fill after the fetch has been logged.
            Run(0.5f);
            Assert.Equal("5", Find("LowPrice/CybeLorHolder3/CybeLorCanvas/PriceText").GetComponent<Text>().text);
            Assert.DoesNotContain(Engine.Lines, l => l.Contains("TorreRaShowCase"));

            Input.SetAxis("Vertical", 1);
            bool near = Run(3, () => GameObject.Find("BuyInfoText") != null);
            Input.SetAxis("Vertical", 0);
            Assert.True(near);
            Run(0.1f);
            Assert.Equal("CYBELOR #5 - 1", Find("TorreRaUICanvas/BuyInfoText").GetComponent<Text>().text);
        }
        finally
        {
            // Stopped in finally so the server shuts down even when an assertion throws.
            listings.Stop();
        }
    }

    [Fact]
    public void MultiplayerTestWithoutCharactersStillLocksTheCursor()
    {
        // Unlocking first means a locked cursor at the end can only come from the scene.
        Cursor.lockState = CursorLockMode.None;
        SceneManager.LoadScene(SCENES.MULTIPLAYER_TEST);
        Assert.True(Run(5, () => NetworkClient.localPlayer != null), string.Join("\n", Engine.Lines));
        // A few more frames after the player spawns, so the lock has time to be applied.
        Run(0.2f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void MultiplayerTestMovesScalesChangesTheModelAndChecksTheFinish()
    {
        Send("REFERENCE", "LoadAllCharactersFromWallet", Wallet);
        Click("MultiplayerTestButton");
        Assert.True(Run(10, () => NetworkClient.localPlayer?.GetComponent<ClientData>().CustomModel != null), string.Join("\n", Engine.Lines));
        ClientData player = NetworkClient.localPlayer.GetComponent<ClientData>();

        Input.Press(KeyCode.K);
        Assert.True(Run(1, () => player.CustomModel.transform.localScale == new Vector3(1.5f, 1, 1)));
        // The first model is kept so the check below proves that choosing #42 swaps in a new
        // object.
        GameObject firstModel = player.CustomModel;
        Input.Press(KeyCode.B);
        Run(0.2f);
        // The button is named after the second wallet entry's AssetName.
        Click("Container/PolyPeer #42");
        Assert.True(Run(5, () => player.CustomModel != null && player.CustomModel != firstModel && player.CharacterDataLight.number == 42));

        Input.SetAxis("Vertical", 1);
        bool reached = Run(10, () => player.transform.position.z > 16.5f);
        Input.SetAxis("Vertical", 0);
        Assert.True(reached);
        Assert.Equal(1f, player.GetComponent<SyncVarPlayerAnimationState>().inputMagnitude);
        Assert.DoesNotContain(Engine.Lines, l => l.Contains("SyncVarPlayerAnimationState"));
        Assert.Equal(5f, player.GetComponent<PlayerMovement>().AnimatorVelocity.z, 2);
        // The player now holds #42, so a signed transaction for #17 should be refused with a log
        // line. The one for #42 should finish the mint.
        Send(player.name, "OnSignedTx", "{\"signedTx\":\"84a4\",\"number\":17}");
        Assert.True(Logged("not its own"));
        Send(player.name, "OnSignedTx", "{\"signedTx\":\"84a4\",\"number\":42}");
        Assert.True(Run(5, () => REFERENCE.UI.GameInformation.Text.text == "Achievement successfully minted"), string.Join("\n", Engine.Lines));
    }
}
