using System;
using System.IO;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection : ICollectionFixture<TestFolders> { }

/// <summary>Removes the run's temporary folder once the tests are done.</summary>
public sealed class TestFolders : IDisposable
{
    public void Dispose() => Directory.Delete(TestHost.Root, true);
}

/// <summary>Starts the host in-process over a fresh data folder, as `dotnet run --project host` does.</summary>
public static class TestHost
{
    public static readonly string Root = Directory.CreateTempSubdirectory("game-test-").FullName;

    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Root, Path.GetRandomFileName())).FullName;

    /// <summary>How far ahead the server clock must run to stand at the next noon (UTC): a test that
    /// counts server days does not cross midnight.</summary>
    public static double ToNoon => (36 - DateTime.UtcNow.TimeOfDay.TotalHours) % 24;

    /// <summary>A start whose random draws repeat (seeded).</summary>
    public static GameHost Start(string data = null, int configVersion = 1, string user = null, double clockAhead = 0, string facebookUser = null)
        => new GameHost(data ?? NewFolder(), configVersion, user, clockAhead, facebookUser, seed: 0);

    /// <summary>A new guest that has reached the main menu.</summary>
    public static GameHost Guest(string data = null, double clockAhead = 0, string user = null)
    {
        GameHost host = Start(data, user: user, clockAhead: clockAhead);
        host.Run("frames 5");
        host.Run("press SetupManager.OnGuestButton");
        host.Run("frames 60");
        return host;
    }

    /// <summary>A press, then the frame it happens in (a replaced popup is destroyed at the frame's end).</summary>
    public static void Tap(this GameHost host, string handler)
    {
        host.Run("press " + handler);
        host.Run("frames 1");
    }

    /// <summary>Steps through the help a screen shows on its first visit (as the back key does);
    /// returns the screens it showed.</summary>
    public static string Help(this GameHost host)
    {
        string seen = "";
        for (int i = 0; i < 10 && CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf; i++)
        {
            seen += host.Screen();
            host.Run("key Escape");
            host.Run("frames 1");
        }
        return seen;
    }

    /// <summary>What the game logs while action runs.</summary>
    public static string Log(Action action)
    {
        TextWriter old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(old); }
        return log.ToString();
    }
}
