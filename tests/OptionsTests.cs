/*
 * Drives the running game through a GameHost by text commands ("click", "frames", "press", "key",
 * "server down/up"). It then checks the rendered screen text, the singletons' state and the
 * player's record on the in-process server. WithScores seeds a data folder's server/database.json
 * before TestHost.Guest starts the host. Rows reads the built leaderboard items back as plain
 * strings, and UserRecord fetches the saved record under the current Firebase user ID. Each click
 * is followed by frames so that UI built over several updates exists before it is asserted on.
 */
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests in one xunit collection never run in parallel, so the shared engine singletons are touched
/// by one test at a time.
/// </summary>
[Collection("engine")]
public class OptionsTests
{
    /// <summary>A data folder whose server already holds 55 made-up global scores (1100..6500)
    /// and the scores of two of the stand-in's Facebook friends.</summary>
    static string WithScores()
    {
        string data = TestHost.NewFolder();
        // Key i gives a score of 1000 + i*100: racer01 has 1100 and racer55 has 6500. The top 50
        // therefore runs from racer55 (6500) down to racer06 (1600), as asserted below.
        string global = string.Join(",", Enumerable.Range(1, 55).Select(i => $"\"racer{i:00}\":{{\"nickName\":\"Racer {i:00}\",\"score\":{1000 + i * 100}}}"));
        string facebook = "\"100000000000002\":{\"nickName\":\"Anna Rider\",\"score\":4200},\"100000000000003\":{\"nickName\":\"Ben Torque\",\"score\":900}";
        Directory.CreateDirectory(Path.Combine(data, "server"));
        // Both boards sit under one Leaderboards node: "global" for everyone and "facebook" keyed
        // by friend IDs.
        File.WriteAllText(Path.Combine(data, "server", "database.json"), "{\"Leaderboards\":{\"global\":{" + global + "},\"facebook\":{" + facebook + "}}}");
        return data;
    }

    /// <summary>The leaderboard rows under List or Player: "position name score", "*" for the player's.</summary>
    static string[] Rows(string container) => Object.FindObjectOfType<LeaderboardCanvas>().transform.Find(container).Cast<Transform>()
        .Select(t => t.GetComponent<LeaderboardItem>())
        .Select(r => $"{r.position.text} {r.name.text} {r.distance.text}" + (r.playerBG.gameObject.activeSelf ? " *" : "")).ToArray();

    /// <summary>
    /// Returns the raw stored JSON, so the tests match fragments such as "\"Music volume\":0"
    /// rather than parsing it.
    /// </summary>
    static string UserRecord(GameHost host) => host.Server.Read("Users/" + FirebaseManager.Instance.UserID);

    [Fact]
    public void LeaderboardShowsTheTop50TheOwnRowAndTheFriends()
    {
        using GameHost host = TestHost.Guest(WithScores());
        // Quotes in the alias must reach the row text unchanged.
        Profile.Instance.playerAlias = "Dale \"Ace\" Moss";
        // 53 seeded scores (1300 and up) beat 1200, so the player is outside the top 50. The own
        // row goes to the Player container with the band text instead of a position.
        SetupManager.Instance.UpdateGlobalScore(1200);
        host.Run("frames 5");
        host.Run("click LEADERBOARDS");
        host.Run("frames 10");
        string[] top = Rows("List");
        Assert.Equal(50, top.Length);
        Assert.Equal("1 Racer 55 6500", top[0]);
        Assert.Equal("50 Racer 06 1600", top[49]);
        Assert.Equal(new[] { "RACERS " + Profile.Instance.playerAlias + " 1200 *" }, Rows("Player"));
        // de-DE writes decimals with a comma; the JSON must still carry 1200.5 with a dot.
        TestHost.InCulture(new System.Globalization.CultureInfo("de-DE"),
            () => Assert.Equal("{\"nickName\":\"A\",\"score\":1200.5}", new LeaderboardEntry("u", 1200.5f, "A").ToJson()));

        host.Run("click FRIENDS");
        host.Run("frames 10");
        string[] friends = Rows("List");
        // Friends are ranked by score (4200 before 900), and the player's own 0-score row sits in
        // the list itself.
        Assert.Equal(4, friends.Length);
        Assert.Equal(new[] { "1 Anna Rider 4200", "2 Ben Torque 900" }, friends.Take(2));
        Assert.Contains("Local Player 0 *", friends.Single(r => r.EndsWith("*")));
        // On the friends board the separate Player container stays empty.
        Assert.Empty(Rows("Player"));
        // The friends' data arrives again (a new login): the list is rebuilt, not added to.
        FacebookManager.Instance.LeaderboardUpdate();
        // The rebuild happens over frames, so the list is read only after stepping.
        host.Run("frames 10");
        Assert.Equal(friends, Rows("List"));
    }

    /// <summary>C6, and A5: the profile saved on close reaches the server.</summary>
    [Fact]
    public void OptionsAreSavedOnCloseAndLeadToLegalCreditsAndSupport()
    {
        using GameHost host = TestHost.Guest();
        host.Run("click OPTIONS");
        host.Run("frames 2");
        // A fresh guest starts at LOW quality.
        Assert.Contains("LOW", host.Screen());
        // MUSIC, SOUND and CONTROLS each toggle once, and two ">" clicks step quality from LOW up
        // to HIGH.
        foreach (string button in new[] { "MUSIC", "SOUND", "CONTROLS", ">", ">" })
            host.Run("click " + button);
        host.Run("click Helper");
        host.Run("click Event");
        host.Run("frames 1");
        Assert.Contains("SWIPE", host.Screen());
        Assert.Contains("HIGH", host.Screen());
        // While options are still open the record keeps the old volume; the save happens only on
        // leaving the screen.
        Assert.Contains("\"Music volume\":1", UserRecord(host));
        Profile.Instance.tutorials[0] = true;
        host.Run("click RESET TUTORIAL");
        Assert.False(Profile.Instance.tutorials[0]);

        // Opening LEGAL leaves options, which triggers the save checked next.
        host.Run("click LEGAL");
        host.Run("frames 2");
        string saved = UserRecord(host);
        foreach (string value in new[] { "\"Music volume\":0", "\"Effect volume\":0", "\"ingameHelper\":false", "\"LocalNotificationEvent\":false", "\"Control method\":true" })
            Assert.Contains(value, saved);
        // The stored preference and the live QualitySettings level must agree on index 2.
        Assert.Equal((int)QualityLevel.High, PlayerPrefs.GetInt("GraphicsQuality"));
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Contains("TERMS OF USE", host.Screen());
        host.Run("click BACK");
        host.Run("click CREDITS");
        host.Run("frames 2");
        Assert.Contains("CREDITS", host.Screen());
        host.Run("click BACK");
        host.Run("frames 2");
        Assert.DoesNotContain("CREDITS\n", host.Screen());
        // TestHost.Log captures what is logged during the click; the OpenURL entry shows the
        // support page was requested.
        Assert.Contains("OpenURL: https://support.example/contact", TestHost.Log(() => host.Run("click SUPPORT")));
    }

    [Fact]
    public void DebugCheatsChangeTheProfileAndSave()
    {
        using GameHost host = TestHost.Guest();
        host.Run("click DEBUG");
        foreach (string cheat in new[] { "+100000 COINS", "+1000 GOLD", "+1000 FRAGMENTS", "COMPLETE ALL TUTORIALS" })
        {
            host.Run("click " + cheat);
            host.Run("frames 1");
        }
        // The totals are the starting balances plus the cheats: 3,500 + 100,000 coins, 60 + 1,000
        // gold and 10 + 1,000 fragments.
        Assert.Equal(103500, Profile.Instance.CurrentSc);
        Assert.Equal(1060, Profile.Instance.CurrentGold);
        string saved = UserRecord(host);
        Assert.Contains("\"Fragment\":1010", saved);
        Assert.Contains("\"nearmissTutorial\":true", saved);

        host.Run("click CAR: FULL TANK");
        host.Run("frames 1");
        // The fuel cheat needs a running race and only shows a message from the menu.
        Assert.Contains("you are not in a race!", host.Screen());
        host.Run("click CLOSE");
        host.Run("frames 1");
        // CLOSE destroys the panel instead of hiding it.
        Assert.Null(Object.FindObjectOfType<DebugPanel>());
    }

    [Fact]
    public void HelpOverlayStepsThroughTheMainMenuAndTheLeaderboardAndPutsItBack()
    {
        using GameHost host = TestHost.Guest();
        host.Run("press MainMenuCanvas.ShowTutorial");
        Assert.Contains("Race missions to earn crates", host.Screen());
        // The main menu help has four steps after its first, and the last NEXT hides the tutorial
        // canvas.
        for (int step = 0; step < 4; step++)
            host.Run("click NEXT");
        Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
        host.Run("click LEADERBOARDS");
        host.Run("frames 5");
        host.Run("press LeaderboardCanvas.ShowTutorial");
        host.Run("frames 1");
        Assert.Contains("Switch between the best racers", host.Screen());
        host.Run("click NEXT");
        Assert.Contains("The top 50 by best distance", host.Screen());
        // Escape inside the leaderboard help advances one step rather than closing the help.
        host.Run("key Escape");
        host.Run("frames 1");
        Assert.Contains("Outside the top 50", host.Screen());
        host.Run("click NEXT");
        Assert.Contains("Your band: RACERS", host.Screen());
        host.Run("click NEXT");
        Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
        // The help lifts items out of the canvas; afterwards the children must be back in their
        // original order.
        Assert.Equal(new[] { "Title", "HelpButton", "BackButton", "Tabs", "List", "Player" },
            Object.FindObjectOfType<LeaderboardCanvas>().transform.Cast<Transform>().Select(t => t.name));
        // The album opened from the driver menu is left in the driver menu's mode, which has no help items
        // there: its help closes at once and the back key still leaves the album.
        host.Run("key Escape");
        host.Run("frames 1");
        host.Run("click DRIVERS");
        host.Run("click PERFORMANCE");
        host.Run("frames 5");
        host.Help();
        host.Run("click BACK");
        host.Run("click ?");
        Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
        host.Run("key Escape");
        host.Run("frames 1");
        Assert.Null(Object.FindObjectOfType<AlbumCanvas>());
    }

    [Fact]
    public void FacebookLogsInFromOptionsTakesTheNameAndLogsOut()
    {
        using GameHost host = TestHost.Guest();
        host.Run("click OPTIONS");
        host.Run("click FacebookButton");
        host.Run("frames 5");
        // After login the button label flips to LOGOUT, and the Facebook name replaces the alias.
        Assert.Contains("FACEBOOK\nLOGOUT", host.Screen());
        Assert.Equal("Local Player", Profile.Instance.playerAlias);
        Assert.Equal(FB.LocalUserId, Profile.Instance.facebookID);
        // The new alias is saved at once.
        Assert.Contains("\"Player Alias\":\"Local Player\"", UserRecord(host));

        host.Run("click FacebookButton");
        host.Run("frames 1");
        Assert.Contains("FACEBOOK\nLOGIN", host.Screen());
        Assert.False(FacebookManager.Instance.IsLoggedIn);
    }

    [Fact]
    public void LeaderboardOfflineOffersRetryThatLoadsTheBoard()
    {
        using GameHost host = TestHost.Guest(WithScores());
        host.Run("click LEADERBOARDS");
        host.Run("frames 5");
        // With the server down, switching to GLOBAL gets no data, leaves the list empty and offers
        // a retry.
        host.Run("server down");
        host.Run("click GLOBAL");
        host.Run("frames 5");
        Assert.Empty(Rows("List"));
        Assert.Contains("[RETRY]", host.Screen());
        host.Run("server up");
        host.Run("click RETRY");
        host.Run("frames 5");
        // Once the server is back, RETRY alone reloads the full top 50.
        Assert.Equal(50, Rows("List").Length);
    }

    [Fact]
    public void OptionsSaveOnlyChanges()
    {
        using GameHost host = TestHost.Guest();
        host.Run("click OPTIONS");
        host.Run("click MUSIC");
        // Music is toggled twice and quality stepped down then up, so nothing differs from the
        // start and closing must log no feature change.
        host.Run("click MUSIC");
        host.Run("click <");
        Assert.Contains("ULTRA", host.Screen());
        host.Run("click >");
        string log = TestHost.Log(() => { host.Run("click BACK"); host.Run("frames 2"); });
        Assert.DoesNotContain("feature.changed", log);
    }
}
