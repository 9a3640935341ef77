using System.Linq;
using Multiplayer.Lobby;
using StandIn;
using UnityEngine;
using Xunit;

public class LobbyTests : PlayTest
{
    [Fact]
    public void CreatingALobbyConnectsAndSpawnsThePlayerWithItsModel()
    {
        LobbyClient player = EnterNewLobby();

        Assert.True(Run(5, () => player.CustomModel != null), string.Join("\n", Engine.Lines));
        Assert.Equal("Lobby", Engine.ActiveScene);
        Assert.Equal(new Vector3(0, 0, 0), player.transform.position);
        Assert.Equal(5, LobbyNetworkManager.lobbyData.code.Length);
    }
}
