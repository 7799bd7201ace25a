using Xunit;

// The launch: boot -> loading -> main, the start screen, the player registered on the server stand-in.
[Collection("engine")]
public class LaunchTests
{
    [Fact]
    public void LaunchPresentsTheStartScreenAndRegistersThePlayer()
    {
        GameHarness.Launch();
        Assert.True(GameHarness.RunUntil(() => Server.StandInServer.State.GetUser(APIManager.Instance.GetUserId()) != null
            && GameHarness.Screen().Contains("InfoBar/Balance: 10")), GameHarness.Screen());
        string screen = GameHarness.Screen();
        Assert.Contains("view StartScreenView", screen);
        Assert.Contains("InfoBar/PlayerName: " + APIManager.Instance.GetUserName(), screen);
        Assert.Contains("InfoBar/Balance: 10", screen);
    }
}
