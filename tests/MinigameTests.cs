/*
 * Runs minigames end to end from a lobby ready-up: LaserJumping through its animation events and a
 * laser hit, a start held back by a player who is not ready, and car racing through three laps to
 * the final leaderboard, the lobby and a later achievement submission. Progress is checked by
 * polling log lines with Logged and the active scene, with Log as the failure message.
 * DriveThreeLaps is shared by both racing tests and needs the race to have started.
 */
using System.Linq;
using Multiplayer.Lobby;
using Multiplayer.Minigames.CarRacing;
using Multiplayer.Minigames.LaserJumping;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinigameTests : PlayTest
{
    private static string Log => string.Join("\n", Engine.Lines);

    [Fact]
    public void LaserJumpingRunsFromReadyUpBackToTheLobbyWithALeaderboardEntry()
    {
        EnterNewLobby();
        Click("ReadyButton");
        // Animation events are sent by hand: EndAnimation starts the lasers and, after the game
        // ends, the cutscene and scene switch return to the lobby.
        Assert.True(Run(10, () => Logged("plays LaserMinigameMapAnimationStart")), Log);
        Send("LaserMinigameMapAnimation", "EndAnimation");
        Assert.True(Run(5, () => GameObject.FindGameObjectsWithTag("Laser").Length > 0), Log);
        // A hit on the local player must take the manual death-animation path that the log line
        // reports.
        Find("LocalPlayer").GetComponent<LaserHitted>().GotHit(false, true);
        Assert.True(Run(1, () => Logged("Death animations not synced => playing manually")), Log);
        Assert.True(Run(90, () => Logged("Minigame ended")), Log);
        Send("LaserMinigameMapAnimation", "PlayEndCutScene");
        Send("LaserMinigameMapAnimation", "SwitchSceneToLobby");

        Assert.True(Run(5, () => Engine.ActiveScene == SCENES.LOBBY_RUNNING), Log);
        // Exactly one leaderboard entry, for the laser scene, must exist after one game.
        Assert.Equal(SCENES.MINIGAME_LASER_JUMPING, Assert.Single(LobbyLeaderboard.instance.leaderboard).minigameScene);
    }

    [Fact]
    public void AMinigameStartsWhenTheLastPlayerNotReadyLeaves()
    {
        EnterNewLobby();
        // A second connection that never readies up keeps the start animation from playing, even
        // after the scene switched; it starts once that connection drops.
        var other = new Mirror.NetworkConnection { connectionId = 100 };
        Mirror.NetworkServer.connections[other.connectionId] = other;
        Click("ReadyButton");
        Assert.True(Run(10, () => Engine.ActiveScene == SCENES.MINIGAME_LASER_JUMPING), Log);
        Run(2);
        Assert.False(Logged("plays LaserMinigameMapAnimationStart"));
        other.Disconnect();
        Assert.True(Run(1, () => Logged("plays LaserMinigameMapAnimationStart")), Log);
    }

    [Fact]
    public void CarRacingRunsThreeLapsToTheFinalLeaderboardAndBackToTheLobby()
    {
        EnterNewLobby();
        // One Next moves the selection from LaserJumping to car racing before readying up.
        Click("NextMinigameButton");
        Click("ReadyButton");
        DriveThreeLaps();

        Assert.True(Run(5, () => GameObject.Find("FinalLeaderboardRow(Clone)") != null), Log);
        // The lap counter stays at "LAP 3/3" after the finish, and the only row belongs to the
        // local player shown as "PLAYER".
        Assert.Equal("LAP 3/3", Find("RacingCanvas/LapCounter").GetComponent<Text>().text);
        Assert.Equal("PLAYER", Find("FinalLeaderboard/FinalLeaderboardRow(Clone)/PlayerName").GetComponent<Text>().text);
        Assert.True(Run(20, () => Engine.ActiveScene == SCENES.LOBBY_RUNNING), Log);
        Assert.Equal(SCENES.MINIGAME_CAR_RACING, LobbyLeaderboard.instance.leaderboard.Last().minigameScene);
    }

    [Fact]
    public void AnAchievementAfterCarRacingIsCheckedAndSubmittedWithTheSignedTransaction()
    {
        EnterNewLobby();
        Click("NextMinigameButton");
        Click("ReadyButton");
        DriveThreeLaps();
        Assert.True(Run(30, () => Engine.ActiveScene == SCENES.LOBBY_RUNNING), Log);
        // Waits six more seconds in the lobby before the signed transactions are sent.
        Run(6);

        // The signed transaction for edition 42 is refused with a log line, while 17 is accepted
        // and reported as minted.
        Send("LocalPlayer", "OnSignedTx", "{\"signedTx\":\"84a4008182\",\"number\":42}");
        Assert.True(Logged("Client tried to submit for a different edition than the one checked"), Log);
        Send("LocalPlayer", "OnSignedTx", "{\"signedTx\":\"84a4008182\",\"number\":17}");
        Assert.True(Run(2, () => GameObject.Find("InfoText")?.GetComponent<Text>().text == "Achievement successfully minted"), Log);
    }

    /// <summary>Waits for the start, then passes the three checkpoints and the finish line three times.</summary>
    private static void DriveThreeLaps()
    {
        // Waits until the race runs, then per lap triggers the three checkpoints and the finish
        // line in that order, with two seconds between laps.
        Assert.True(Run(15, () => RacingTrackGameHandler.instance != null && RacingTrackGameHandler.instance.gameRunning), Log);
        var car = Find("LocalPlayer").GetComponent<RacingTrackLap>();
        foreach (int lap in Enumerable.Range(0, 3))
        {
            foreach (string line in new[] { "Checkpoint1", "Checkpoint2", "Checkpoint3", "FinishLine" })
            {
                Engine.Message(car, "OnTriggerEnter", Find(line).GetComponent<Collider>());
            }
            Run(2);
        }
    }
}
