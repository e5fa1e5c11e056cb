using System.IO;
using Protection;
using Xunit;

[Collection("engine")]
public class MissionTests
{
    /// <summary>A tap, then the frame it happens in (destroyed popups go at the frame's end).</summary>
    static void Tap(GameHost host, string handler)
    {
        host.Run("press " + handler);
        host.Run("frames 1");
    }

    [Fact]
    public void MissionsRerollForCashCompleteForGoldAndStartARace()
    {
        using GameHost host = TestHost.Guest();
        Tap(host, "MainMenuCanvas.MissionsMode");
        host.Run("frames 5");
        Objectives o = Objectives.Instance;
        Assert.Contains(o.easy.GetDescription(), host.Screen());

        eObjective old = o.hard.type;
        Tap(host, "MissionCanvas.ShowMissionPopup Hard");
        Tap(host, "MissionBuyPopup.SkipMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        Assert.NotEqual(old, o.hard.type);
        Assert.Equal(2000, Profile.Instance.CurrentSc);
        Assert.StartsWith(o.hard.name, ProtectedPlayerPrefs.GetString("Objectives_hard"));

        Tap(host, "MissionCanvas.ShowMissionPopup Easy");
        Tap(host, "MissionBuyPopup.BuyMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        Assert.Contains("Popup::Title_03", host.Screen());
        Assert.False(o.easy.completed);
        Profile.Instance.AddGold(200);
        Tap(host, "MissionCanvas.ShowMissionPopup Easy");
        Tap(host, "MissionBuyPopup.BuyMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        host.Run("frames 2");
        Assert.True(o.easy.completed);
        Assert.Equal(60, Profile.Instance.CurrentGold);

        o.medium.DebugComplated();
        o.hard.DebugComplated();
        Tap(host, "MissionCanvas.StartMissionGameMode");
        Assert.Contains("ALL MISSIONS DONE", host.Screen());
        Tap(host, "MissionCanvas.ShowMissionPopup Hard");
        Tap(host, "MissionBuyPopup.SkipMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        Tap(host, "MissionCanvas.ShowMissionPopup Medium");
        Tap(host, "MissionBuyPopup.SkipMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        Tap(host, "MissionCanvas.ShowMissionPopup Hard");
        Tap(host, "MissionBuyPopup.SkipMissionButtonClick");
        Tap(host, "PopupCanvas.PositiveEvent");
        Assert.Contains("Popup::Title_02", host.Screen());
        Assert.Equal(500, Profile.Instance.CurrentSc);
        Tap(host, "PopupCanvas.NegativeEvent");
        Tap(host, "MissionCanvas.StartMissionGameMode");
        host.Run("frames 5");
        Assert.Equal(eGameMode.eGM_Mission, GameMode.gameMode);
        Assert.Equal("Harbor", TuningManager.currentTrack.PrefabName);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingCanvas>());
    }

    [Fact]
    public void EventScreenShowsBestAndRankTiersAndStartsARaceWithBoosters()
    {
        string data = TestHost.NewFolder();
        Directory.CreateDirectory(Path.Combine(data, "server"));
        File.WriteAllText(Path.Combine(data, "server", "database.json"), "{\"Leaderboards\":{\"Event_HarborNight\":{"
            + "\"a\":{\"nickName\":\"A\",\"score\":20000},\"b\":{\"nickName\":\"B\",\"score\":12000},\"c\":{\"nickName\":\"C\",\"score\":7000}}}}");
        using GameHost host = TestHost.Guest(data);
        Profile p = Profile.Instance;
        SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
        Tap(host, "MainMenuCanvas.ShowEventCanvas");
        host.Run("frames 10");
        string screen = host.Screen();
        Assert.Contains("Harbor Night Cup", screen);
        Assert.Contains("0 yd", screen);
        Assert.Contains(evt.DailyRewards[2].NameID + "\n", screen);
        Assert.Contains("15,000 yd", screen);
        Tap(host, "EventCanvas.OnRewardPanelActivate");
        host.Run("frames 10");
        Assert.Contains("20,000 yd", host.Screen());
        Assert.Contains("12,000 yd", host.Screen());

        Tap(host, "EventCanvas.OnRacePanelActivate");
        Tap(host, "EventCanvas.StartEvent");
        Assert.Contains("NO EVENT TICKETS", host.Screen());
        Tap(host, "PopupCanvas.NegativeEvent");
        p.monsterTickets = 1;
        Tap(host, "EventCanvas.StartEvent");
        Tap(host, "EventBoosterCanvas.AddPack 4");
        Assert.Equal(0.05f, Tuning.fuelBooster);
        Assert.Contains("5,000", host.Screen());
        host.Run("frames 400");
        Assert.Equal(eGameMode.eGM_Event, GameMode.gameMode);
        Assert.Equal(0, (int)p.monsterTickets);
        Assert.Equal(1000, p.CurrentSc);
        Assert.NotNull(evt.RunningEventData);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingCanvas>());
    }

    [Fact]
    public void EventRaceFinishPaysCardsUploadsTheScoreAndTheEventEndPaysTheRank()
    {
        string data = TestHost.NewFolder();
        using (GameHost host = TestHost.Guest(data))
        {
            SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
            evt.StartRuningEvent();
            Assert.Equal(2, evt.FinishRuningEvent(9000).Count);
            Profile.Instance.notRewardedEvents += evt.LeaderboardID + ";";
            host.Run("press SetupManager.SaveProfile");
            host.Run("frames 10");
            Assert.Contains("\"score\":9000", host.Server.Read("Leaderboards/Event_HarborNight/" + FirebaseManager.Instance.UserID));
            Tap(host, "MainMenuCanvas.ShowEventCanvas");
            host.Run("frames 10");
            Assert.Contains("9,000 yd", host.Screen());
            Assert.Equal(2, host.Screen().Split("CLAIMED").Length - 1);
        }
        double hours = (new System.DateTime(2036, 1, 2) - System.DateTime.UtcNow).TotalHours;
        using (GameHost host = TestHost.Start(data, clockAhead: hours))
        {
            host.Run("frames 60");
            Assert.Contains("EVENT RESULTS", host.Screen());
            Assert.Contains("LEADER", host.Screen());
            Tap(host, "EventRewardPopup.Claim");
            Assert.Equal(110, Profile.Instance.CurrentGold);
            Assert.DoesNotContain("Event_HarborNight", ProtectedPlayerPrefs.GetString("notRewardedEvents"));
            Assert.DoesNotContain("EVENT RESULTS", host.Screen());
        }
    }
}
