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

    /// <summary>A guest that has reached the main menu: a new one past its first run.</summary>
    public static GameHost Guest(string data = null, double clockAhead = 0, string user = null)
    {
        GameHost host = Start(data, user: user, clockAhead: clockAhead);
        host.Run("frames 5");
        host.Run("press SetupManager.OnGuestButton");
        host.Run("frames 60");
        if (!Profile.Instance.tutorials[5]) host.FirstRun();
        return host;
    }

    /// <summary>The first run: the welcome's driver pick starts the first mission race, which the player
    /// leaves from the pause screen; back from the missions to the main menu, past the help of each, where the
    /// day's login reward is claimed (500 cash): else the calendar greets each return to the menu that day.</summary>
    public static void FirstRun(this GameHost host)
    {
        host.Run("click AvatarCard(Clone)");
        host.Run("click SELECT");
        host.Run("frames 40");
        host.Run("tap 540 960");
        host.Run("frames 100");
        host.Tap("HUDCanvas.ShowPause");
        host.Tap("PauseCanvas.BackToMenu");
        host.Run("click YES");
        host.Run("frames 60");
        host.Help();
        host.Tap("MissionCanvas.BackToMenu");
        host.Help();
        host.Tap("MainMenuCanvas.ShowDailyRewardCalendar");
        host.Tap("DailyRewardPopup.Claim");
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

    /// <summary>Runs action on a device of that culture (decimal separator and all).</summary>
    public static void InCulture(System.Globalization.CultureInfo culture, Action action)
    {
        var device = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = culture;
        try { action(); } finally { System.Globalization.CultureInfo.CurrentCulture = device; }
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
