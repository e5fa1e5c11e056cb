using Xunit;

[Collection("engine")]
public class StartTests
{
    [Fact]
    public void FreshStartShowsTheLoginPanel()
    {
        using GameHost host = TestHost.Start();
        host.Run("frames 5");
        string screen = host.Screen();
        Assert.Contains("[PLAY AS GUEST]", screen);
        Assert.Contains("[SIGN IN WITH GOOGLE PLAY]", screen);
    }
}
