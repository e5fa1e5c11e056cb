/*
 * Checks start-up and sign-in: the login panel, guest and local-user sign-in, automatic sign-in of
 * a returning player, account switching from the options, token refresh, the server error and
 * update panels, config caching, and the protected prefs JSON store. Several tests run a first
 * guest session, dispose of it, and start again over the same data folder, reading or editing the
 * server's database.json between runs. Every test starts its own host, except the last, which
 * resets the engine and works on the prefs directly.
 */
using System.IO;
using Protection;
using Xunit;

[Collection("engine")]
public class StartTests
{
    /// <summary>
    /// Reads the server-side profile file of a data folder; the tests search its raw text.
    /// </summary>
    static string ServerProfile(string data) => File.ReadAllText(Path.Combine(data, "server", "database.json"));

    [Fact]
    public void FreshStartShowsTheLoginPanel()
    {
        using GameHost host = TestHost.Start();
        // Five frames let the setup screen show before it is read.
        host.Run("frames 5");
        string screen = host.Screen();
        Assert.Contains("[PLAY AS GUEST]", screen);
        Assert.Contains("[SIGN IN WITH GOOGLE PLAY]", screen);
    }

    [Fact]
    public void GuestSignInReachesTheMainMenuWithANewProfileAndTheConfig()
    {
        string data = TestHost.NewFolder();
        using GameHost host = TestHost.Guest(data);
        // The new profile's 3000 cash and 60 gold, and the first day's 500 cash.
        Assert.Equal((3500, 60), (Profile.Instance.CurrentSc, Profile.Instance.CurrentGold));
        // The config is loaded by the time sign-in reaches the menu: 16 pilots and a current
        // sponsored event.
        Assert.Equal(16, TuningManager.Pilots.Count);
        Assert.NotNull(SponsoredEventManager.Instance.CurrentEvent);
        host.Run("frames 40");
        string screen = host.Screen();
        Assert.Contains("3,500", screen);
        Assert.Contains("[MISSIONS]", screen);
        Assert.DoesNotContain("SetupCanvas", screen);
        // The new profile is stored on the server under an id that begins with ANDROID_.
        Assert.Contains("\"ANDROID_", ServerProfile(data));
    }

    [Fact]
    public void GooglePlaySignInUsesTheLocalUser()
    {
        string data = TestHost.NewFolder();
        using GameHost host = TestHost.Start(data, user: "player42");
        host.Run("frames 5");
        host.Run("press SetupManager.OnSignInButton");
        host.Run("frames 60");
        Assert.Contains("CHOOSE YOUR DRIVER", host.Screen());
        Assert.Equal("player42", Profile.Instance.playerAlias);
        Assert.Contains("ANDROID_PGS_player42", ServerProfile(data));
    }

    [Fact]
    public void ReturningPlayerSignsInByItselfAndReadsTheProfileFromTheServer()
    {
        string data = TestHost.NewFolder();
        // The first guest run creates the profile; the server copy's gold is then rewritten from
        // 60 to 75, so 75 after the restart shows the profile was read from the server.
        TestHost.Guest(data).Dispose();
        string db = Path.Combine(data, "server", "database.json");
        File.WriteAllText(db, File.ReadAllText(db).Replace("\"Current Gold\":60", "\"Current Gold\":75"));
        using GameHost host = TestHost.Start(data);
        host.Run("frames 60");
        Assert.Contains("[MISSIONS]", host.Screen());
        Assert.Equal(75, Profile.Instance.CurrentGold);
    }

    [Fact]
    public void SwitchingAccountFromOptionsCopiesTheProgressOrLoadsTheOtherAccounts()
    {
        string data = TestHost.NewFolder();
        using GameHost host = TestHost.Guest(data, user: "player7");
        // 60 + 40 = 100 gold; keeping the progress carries the 100 into the signed-in account.
        Profile.Instance.AddGold(40, false);
        host.Run("click OPTIONS");
        host.Run("click SIGN IN");
        host.Run("click SIGN IN AND KEEP THIS PROGRESS");
        host.Run("frames 60");
        Assert.Contains("[MISSIONS]", host.Screen());
        Assert.Equal(100, Profile.Instance.CurrentGold);
        Assert.Contains("ANDROID_PGS_player7", ServerProfile(data));

        // These 5 gold are lost on sign-out: signing back in loads 100 from the account's server
        // profile.
        Profile.Instance.AddGold(5, false);
        host.Run("click OPTIONS");
        host.Run("click SIGN OUT");
        host.Run("click SignInButton");
        host.Run("frames 60");
        Assert.Contains("[MISSIONS]", host.Screen());
        Assert.Equal(100, Profile.Instance.CurrentGold);
        Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt(SetupManager.connectionMode, -1));
    }

    /// <summary>
    /// The token sits in a private instance field, so it is read by reflection.
    /// </summary>
    static string IdToken() => (string)typeof(FirebaseManager).GetField("IdToken", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(FirebaseManager.Instance);

    /// <summary>Frames of a minute each, as if the menu stayed open that long.</summary>
    static void Minutes(GameHost host, int minutes)
    {
        // Each frame counts as 60 seconds; finally puts back the usual 1/30 second even when Run
        // throws.
        UnityEngine.EngineHost.FrameTime = 60f;
        try { host.Run("frames " + minutes); }
        finally { UnityEngine.EngineHost.FrameTime = 1f / 30f; }
    }

    [Fact]
    public void AnAccountSwitchAfterATokenRefreshKeepsTheNewAccountsToken()
    {
        using GameHost host = TestHost.Guest(user: "player8");
        string guest = IdToken();
        // 70 minutes runs past an hour, so the guest's token is refreshed.
        Minutes(host, 70);
        Assert.NotEqual(guest, IdToken()); // the guest's token was refreshed after its hour
        host.Run("click OPTIONS");
        host.Run("click SIGN IN");
        host.Run("click SIGN IN AND KEEP THIS PROGRESS");
        host.Run("frames 60");
        Assert.Contains("[MISSIONS]", host.Screen());
        string player = IdToken();
        // Past the hour of the guest's refreshed token, short of the player's.
        Minutes(host, 55);
        // An unchanged token shows the switched account's own token was still in use after those
        // 55 minutes.
        Assert.Equal(player, IdToken());
    }

    [Fact]
    public void ServerErrorPanelRetriesAndUpdatePanelStopsAnOldAppAndLeadsToTheStore()
    {
        using (GameHost host = TestHost.Start())
        {
            // With the server down, the guest sign-in lands on the retry panel; once the server is
            // back up, RETRY gets through.
            host.Run("server down");
            host.Run("frames 5");
            host.Run("click PLAY AS GUEST");
            host.Run("frames 30");
            Assert.Contains("[RETRY]", host.Screen());
            host.Run("server up");
            host.Run("click RETRY");
            host.Run("frames 60");
            Assert.Contains("CHOOSE YOUR DRIVER", host.Screen());
        }
        string data = TestHost.NewFolder();
        TestHost.Guest(data).Dispose();
        // Config version 2 over an existing profile shows the update panel instead of the menu,
        // and UPDATE logs an OpenURL call.
        using (GameHost host = TestHost.Start(data, configVersion: 2))
        {
            host.Run("frames 60");
            Assert.Contains("A NEW VERSION IS AVAILABLE", host.Screen());
            Assert.DoesNotContain("[MISSIONS]", host.Screen());
            Assert.Contains("OpenURL: https://store.example/app", TestHost.Log(() => host.Run("click UPDATE")));
        }
    }

    [Fact]
    public void UnchangedConfigIsNotDownloadedAgain()
    {
        string data = TestHost.NewFolder();
        string local = Path.Combine(data, "device", "android_config");
        TestHost.Guest(data).Dispose();
        // The config file is back-dated; because the config is unchanged, it is not downloaded
        // again and keeps that date.
        File.SetLastWriteTimeUtc(local, new System.DateTime(2020, 1, 1));
        using (GameHost again = TestHost.Start(data)) again.Run("frames 60");
        Assert.Equal(new System.DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(local));
        // Changed local content makes the next start download the config again.
        File.WriteAllText(local, "stale");
        using (GameHost third = TestHost.Start(data)) third.Run("frames 60");
        Assert.NotEqual("stale", File.ReadAllText(local));
    }

    [Fact]
    public void ProfileStoreRoundTripsThroughJsonAndANullBodyClearsIt()
    {
        // Resets the engine and process state and points storage at a fresh folder, so only the
        // values set here exist.
        UnityEngine.EngineHost.Reset();
        FreshProcess.Restore();
        UnityEngine.Application.persistentDataPath = TestHost.NewFolder();
        ProtectedPlayerPrefs.SetInt("Current Gold", 61);
        ProtectedPlayerPrefs.SetLong("Next Daily Reward Date", 638000000000000000L);
        ProtectedPlayerPrefs.SetValue("volume", 0.25f);
        ProtectedPlayerPrefs.SetBool("NoAds", true);
        ProtectedPlayerPrefs.SetString("ActiveTracks", "HarborCanyon");
        string json = ProtectedPlayerPrefs.ToJson(false);
        // A "null" body clears the store: ints read 0 and strings read empty.
        ProtectedPlayerPrefs.FromJson("null");
        Assert.Equal(0, ProtectedPlayerPrefs.GetInt("Current Gold"));
        Assert.Equal("", ProtectedPlayerPrefs.GetString("ActiveTracks"));
        // Loading the saved JSON brings back all five typed values.
        ProtectedPlayerPrefs.FromJson(json);
        Assert.Equal((61, 638000000000000000L, 0.25f, true, "HarborCanyon"),
            (ProtectedPlayerPrefs.GetInt("Current Gold"), ProtectedPlayerPrefs.GetLong("Next Daily Reward Date"),
             ProtectedPlayerPrefs.GetFloat("volume"), ProtectedPlayerPrefs.GetBool("NoAds"), ProtectedPlayerPrefs.GetString("ActiveTracks")));
    }
}
