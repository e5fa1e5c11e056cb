/*
 * Drives a hosted game through TestHost and GameHost commands to check what it does on the device
 * side. Pausing schedules reminders in EtceteraAndroid and resuming clears them. Snapshots are
 * saved and loaded through the Google Play saved-game client, and a screenshot is shared from the
 * race results. Each test disposes its host through using. The shared "engine" collection keeps
 * xUnit from running these tests in parallel with others that change the same static state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class DeviceTests
{
    /// <summary>
    /// Single throws unless exactly one scheduled reminder has the code, so a missing or duplicated
    /// reminder fails the test.
    /// </summary>
    static long In(int code) => EtceteraAndroid.Scheduled.Single(n => n.requestCode == code).secondsFromNow;

    [Fact]
    public void PauseSchedulesTheRemindersAndResumeCancelsThem()
    {
        // The server clock two weeks before the events table's second event starts.
        string start = File.ReadAllLines(Path.Combine(GameHost.Root, "src", "Config", "events.txt"))[2].Split('\t')[3];
        // The start is the fourth tab-separated column of row index 2, parsed with the invariant
        // culture so the device culture can't change it.
        DateTime next = DateTime.Parse(start, CultureInfo.InvariantCulture);
        using GameHost host = TestHost.Guest(clockAhead: (next.AddDays(-14) - DateTime.UtcNow).TotalHours);
        Objectives.Instance.medium.DebugComplated();
        host.Tap("MainMenuCanvas.MissionsMode");
        host.Help();
        host.Run("click MEDIUM CRATE");
        Profile.Energy.Decrease(1); // what a race start spends
        host.Run("frames 2");
        string log = TestHost.Log(() => host.Run("pause"));
        Assert.Equal(new[] { 1, 2, 3, 4 }, EtceteraAndroid.Scheduled.Select(n => n.requestCode));
        // Each window ends at the exact delay, 7200 s being two hours here, and reaches five
        // seconds below it to allow for time passing between setting the clock and the pause.
        Assert.InRange(In(1), 7195, 7200);
        Assert.InRange(In(2), 595, 600);
        Assert.InRange(In(3), 21595, 21600);
        // 14 * 86400 = 1,209,600 seconds, the two weeks the clock was placed before the event's
        // start.
        Assert.InRange(In(4), 14 * 86400 - 5, 14 * 86400);
        Assert.Contains(SponsoredEventManager.Instance.Events[1].Name, log);
        host.Run("resume");
        Assert.Empty(EtceteraAndroid.Scheduled);
    }

    [Fact]
    public void CloudSaveWritesASnapshotAndLoadsItBack()
    {
        LoadResult refused = null;
        using (GameHost guest = TestHost.Guest())
            new GooglePlayCloudSave().Load("progress", r => refused = r);
        // refused is read right after Load, so the callback has to run before Load returns, or the
        // assert meets null.
        Assert.Equal("Not signed in", refused.error);

        using GameHost host = TestHost.Start(user: "player-1");
        host.Run("frames 5");
        host.Run("press SetupManager.OnSignInButton");
        host.Run("frames 60");
        var cloud = new GooglePlayCloudSave();
        SaveResult saved = null;
        LoadResult loaded = null;
        cloud.Save("progress", new CloudSaveData { name = "progress", data = new byte[] { 1, 2, 3 } }, r => saved = r);
        cloud.Load("progress", r => loaded = r);
        Assert.True(saved.success);
        Assert.Equal("progress", loaded.data.name);
        Assert.Equal(new byte[] { 1, 2, 3 }, loaded.data.data);

        // A snapshot that fails to open fails the save and the load that asked.
        GooglePlayGames.BasicApi.SavedGame.SavedGameClient.OpenStatus = GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.TimeoutError;
        // OpenStatus is static, so the finally puts Success back for any later test in the
        // collection.
        try
        {
            saved = null;
            loaded = null;
            cloud.Save("progress", new CloudSaveData { name = "progress", data = new byte[] { 4 } }, r => saved = r);
            Assert.False(saved.success);
            cloud.Load("progress", r => loaded = r);
            Assert.Null(loaded.data);
        }
        finally { GooglePlayGames.BasicApi.SavedGame.SavedGameClient.OpenStatus = GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success; }
    }

    [Fact]
    public void ShareFromTheResultsWritesAPngAndClosesTheShareScreen()
    {
        using GameHost host = RaceTests.Race();
        RaceTests.Go(host);
        Tuning.fuelBooster = -200f;
        RaceTests.EndRace(host);
        host.Run("click SHARE");
        Assert.Contains("DISTANCE: ", host.Screen());
        Assert.DoesNotContain("[RESTART]", host.Screen());
        host.Run("click SHARE");
        host.Run("frames 2");
        // The first SHARE only opens the share screen; the second writes exactly one PNG under
        // persistentDataPath within two frames.
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.png"));
        host.Run("click CLOSE");
        Assert.Contains("[RESTART]", host.Screen());
        // Closing the share screen also has to leave Time.timeScale at 1.
        Assert.Equal(1f, Time.timeScale);
    }
}
