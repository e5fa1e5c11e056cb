using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class OptionsTests
{
    /// <summary>A data folder whose server already holds 55 made-up global scores (1100..6500)
    /// and the scores of two of the stand-in's Facebook friends.</summary>
    static string WithScores()
    {
        string data = TestHost.NewFolder();
        string global = string.Join(",", Enumerable.Range(1, 55).Select(i => $"\"racer{i:00}\":{{\"nickName\":\"Racer {i:00}\",\"score\":{1000 + i * 100}}}"));
        string facebook = "\"100000000000002\":{\"nickName\":\"Anna Rider\",\"score\":4200},\"100000000000003\":{\"nickName\":\"Ben Torque\",\"score\":900}";
        Directory.CreateDirectory(Path.Combine(data, "server"));
        File.WriteAllText(Path.Combine(data, "server", "database.json"), "{\"Leaderboards\":{\"global\":{" + global + "},\"facebook\":{" + facebook + "}}}");
        return data;
    }

    /// <summary>The leaderboard rows under List or Player: "position name score", "*" for the player's.</summary>
    static string[] Rows(string container) => Object.FindObjectOfType<LeaderboardCanvas>().transform.Find(container).Cast<Transform>()
        .Select(t => t.GetComponent<LeaderboardItem>())
        .Select(r => $"{r.position.text} {r.name.text} {r.distance.text}" + (r.playerBG.gameObject.activeSelf ? " *" : "")).ToArray();

    static string UserRecord(GameHost host) => host.Server.Read("Users/" + FirebaseManager.Instance.UserID);

    static void Escape(GameHost host)
    {
        Input.SimulateKey(KeyCode.Escape);
        host.Run("frames 1");
    }

    [Fact]
    public void LeaderboardShowsTheTop50TheOwnRowAndTheFriends()
    {
        using GameHost host = TestHost.Guest(WithScores());
        SetupManager.Instance.UpdateGlobalScore(1200);
        host.Run("frames 5");
        host.Run("press MainMenuCanvas.ShowLeaderboard");
        host.Run("frames 10");
        string[] top = Rows("List");
        Assert.Equal(50, top.Length);
        Assert.Equal("1 Racer 55 6500", top[0]);
        Assert.Equal("50 Racer 06 1600", top[49]);
        Assert.Equal(new[] { "RACERS " + Profile.Instance.playerAlias + " 1200 *" }, Rows("Player"));

        host.Run("press LeaderboardManager.SetLeaderBoardMode false");
        host.Run("frames 10");
        string[] friends = Rows("List");
        Assert.Equal(4, friends.Length);
        Assert.Equal(new[] { "1 Anna Rider 4200", "2 Ben Torque 900" }, friends.Take(2));
        Assert.Contains("Local Player 0 *", friends.Single(r => r.EndsWith("*")));
        Assert.Empty(Rows("Player"));
    }

    [Fact]
    public void OptionsAreSavedOnCloseAndLeadToLegalCreditsAndSupport()
    {
        using GameHost host = TestHost.Start(user: "pgs-7");
        host.Run("frames 5");
        host.Run("press SetupManager.OnGuestButton");
        host.Run("frames 60");
        host.Run("press MainMenuCanvas.ShowOptions");
        host.Run("frames 2");
        Assert.Contains("LOW", host.Screen());
        foreach (string press in new[] { "ChangeMusicState", "ChangeSoundState", "OnHelperStateChanged false", "LocalNotificationEvent false", "ControlMethod", "NextQualityLevel", "NextQualityLevel" })
            host.Run("press OptionsCanvas." + press);
        host.Run("frames 1");
        Assert.Contains("SWIPE", host.Screen());
        Assert.Contains("HIGH", host.Screen());
        Assert.Contains("\"Music volume\":1", UserRecord(host));
        Profile.Instance.tutorials[0] = true;
        host.Run("press OptionsCanvas.OnResetIngameTutorial");
        Assert.False(Profile.Instance.tutorials[0]);

        host.Run("press OptionsCanvas.OpenLegal");
        host.Run("frames 2");
        string saved = UserRecord(host);
        foreach (string value in new[] { "\"Music volume\":0", "\"Effect volume\":0", "\"ingameHelper\":false", "\"LocalNotificationEvent\":false", "\"Control method\":true" })
            Assert.Contains(value, saved);
        Assert.Equal((int)QualityLevel.High, PlayerPrefs.GetInt("GraphicsQuality"));
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Contains("TERMS OF USE", host.Screen());
        host.Run("press LegalCanvas.BackButton");
        host.Run("press OptionsCanvas.OpenCredits");
        host.Run("frames 2");
        Assert.Contains("CREDITS", host.Screen());
        host.Run("press LegalCanvas.BackButton");
        host.Run("frames 2");
        Assert.DoesNotContain("CREDITS\n", host.Screen());
        Assert.Contains("OpenURL: https://support.example/contact", TestHost.Log(() => host.Run("press OptionsCanvas.MailToSupport")));

        host.Run("press OptionsCanvas.OnSignButton");
        Assert.Contains("[SIGN IN AND KEEP THIS PROGRESS]", host.Screen());
        Object.FindObjectsOfType<Button>().Single(b => b.name == "SignInWithCopyButton").onClick.Invoke();
        host.Run("frames 60");
        Assert.Equal(ConnectionMode.Social, FirebaseManager.Instance.ConnectionMode);
        Assert.Equal("ANDROID_PGS_pgs-7", FirebaseManager.Instance.UserID);
    }

    [Fact]
    public void DebugCheatsChangeTheProfileAndSave()
    {
        using GameHost host = TestHost.Guest();
        host.Run("press MainMenuCanvas.ShowDebugPanel");
        foreach (string cheat in new[] { "GiveCoins", "GiveGold", "GiveFregmant", "CompleteTutoriall" })
        {
            host.Run("press DebugPanel." + cheat);
            host.Run("frames 1");
        }
        Assert.Equal(103000, Profile.Instance.CurrentSc);
        Assert.Equal(1060, Profile.Instance.CurrentGold);
        string saved = UserRecord(host);
        Assert.Contains("\"Fragment\":1010", saved);
        Assert.Contains("\"nearmissTutorial\":true", saved);

        host.Run("press DebugPanel.CarStatSetFuel 1");
        host.Run("frames 1");
        Assert.Contains("you are not in a race!", host.Screen());
        host.Run("press DebugPanel.Close");
        host.Run("frames 1");
        Assert.DoesNotContain("DEBUG", host.Screen());
    }

    [Fact]
    public void HelpOverlayStepsThroughTheMenuAndSkipsAllTutorials()
    {
        using GameHost host = TestHost.Guest();
        host.Run("press MainMenuCanvas.ShowLeaderboard");
        host.Run("frames 5");
        host.Run("press LeaderboardCanvas.ShowTutorial");
        host.Run("frames 1");
        Assert.Contains("Switch between the best racers", host.Screen());
        host.Run("press GuiTutorialManager.NextElem");
        Assert.Contains("The top 50 by best distance", host.Screen());
        Escape(host);
        Assert.Contains("Outside the top 50", host.Screen());
        Escape(host);
        Assert.Contains("Your band: RACERS", host.Screen());
        Escape(host);
        Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
        Assert.Equal(new[] { "Title", "HelpButton", "BackButton", "Tabs", "List", "Player" },
            Object.FindObjectOfType<LeaderboardCanvas>().transform.Cast<Transform>().Select(t => t.name));

        CanvasManager.Instance.EnableGuiTutorialCanvas(true);
        CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox("Tap to start the race.", "Start", 2, "TAP TO CONTINUE", true);
        Assert.Contains("[SKIP ALL TUTORIALS]", host.Screen());
        host.Run("press GuiTutorialManager.SkipTutorials");
        host.Run("frames 1");
        Assert.All(Profile.Instance.tutorials, Assert.True);
        Assert.Contains("\"nearmissTutorial\":true", UserRecord(host));
        Assert.DoesNotContain("[SKIP ALL TUTORIALS]", host.Screen());
    }

    [Fact]
    public void FacebookLogsInFromOptionsTakesTheNameReadsFriendsLogsOutAndShares()
    {
        using GameHost host = TestHost.Guest(WithScores());
        host.Run("press MainMenuCanvas.ShowOptions");
        host.Run("press OptionsCanvas.FacebookLogin");
        host.Run("frames 5");
        Assert.Contains("FACEBOOK\nLOGOUT", host.Screen());
        Assert.Equal("Local Player", Profile.Instance.playerAlias);
        Assert.Equal(FB.LocalUserId, Profile.Instance.facebookID);
        Assert.Contains("\"Player Alias\":\"Local Player\"", UserRecord(host));

        FacebookManager.Instance.GetFriendsLeaderboardPoints();
        host.Run("frames 5");
        Assert.Equal(new[] { "Anna Rider 4200", "Ben Torque 900" }, FacebookManager.Instance.Friends.Take(2).Select(f => f.name + " " + f.score));
        Assert.Equal(4, FacebookManager.Instance.Friends.Count);

        host.Run("press OptionsCanvas.FacebookLogin");
        host.Run("frames 1");
        Assert.Contains("FACEBOOK\nLOGIN", host.Screen());
        Assert.False(FacebookManager.Instance.IsLoggedIn);
    }

    [Fact]
    public void LeaderboardOfflineOffersRetryThatLoadsTheBoard()
    {
        using GameHost host = TestHost.Guest(WithScores());
        host.Run("press MainMenuCanvas.ShowLeaderboard");
        host.Server.Online = false;
        host.Run("press LeaderboardManager.SetLeaderBoardMode true");
        host.Run("frames 5");
        Assert.Empty(Rows("List"));
        Assert.Contains("[RETRY]", host.Screen());
        host.Server.Online = true;
        Object.FindObjectsOfType<Button>().Single(b => b.name == "RetryButton").onClick.Invoke();
        host.Run("frames 5");
        Assert.Equal(50, Rows("List").Length);
    }

    [Fact]
    public void OptionsSaveOnlyChangesAndHelpOnAMenuWithoutItemsLeavesEscapeToTheMenu()
    {
        using GameHost host = TestHost.Guest();
        host.Run("press MainMenuCanvas.ShowOptions");
        host.Run("press OptionsCanvas.ChangeMusicState");
        host.Run("press OptionsCanvas.ChangeMusicState");
        host.Run("press OptionsCanvas.PreQualityLevel");
        Assert.Contains("ULTRA", host.Screen());
        host.Run("press OptionsCanvas.NextQualityLevel");
        string log = TestHost.Log(() => { host.Run("press OptionsCanvas.BackToMenu"); host.Run("frames 2"); });
        Assert.DoesNotContain("feature.changed", log);

        host.Run("press MainMenuCanvas.ShowOptions");
        host.Run("press HeaderCanvas.ShowTutorial");
        Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
        Escape(host);
        host.Run("frames 1");
        Assert.Null(Object.FindObjectOfType<OptionsCanvas>());
        Assert.NotNull(Object.FindObjectOfType<MainMenuCanvas>());
    }
}
