/*
 * Exercises missions, daily activities, the track list and the sponsored event. Tests drive the
 * screens through TestHost and also call Objectives, Profile, TrackMission and SponsorEvent
 * directly to force completions, rerolls and race results. EventScores seeds a data folder with a
 * server leaderboard before the host starts. Several tests shift the server clock or rewrite saved
 * start times to cross the reward and refresh boundaries.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Protection;
using Xunit;

[Collection("engine")]
public class MissionTests
{
    /// <summary>A data folder whose server holds these scores on the event's leaderboard.</summary>
    static string EventScores(string entries)
    {
        // entries is spliced as raw JSON members into the Event_HarborNight object, so callers
        // pass comma-separated "key":{...} pairs with escaped quotes; an empty string gives an
        // empty leaderboard.
        string data = TestHost.NewFolder();
        Directory.CreateDirectory(Path.Combine(data, "server"));
        File.WriteAllText(Path.Combine(data, "server", "database.json"), "{\"Leaderboards\":{\"Event_HarborNight\":{" + entries + "}}}");
        return data;
    }

    [Fact]
    public void MissionsRerollForCashCompleteForGoldAndStartARace()
    {
        using GameHost host = TestHost.Guest();
        host.Tap("MainMenuCanvas.MissionsMode");
        host.Help();
        Objectives o = Objectives.Instance;
        Assert.Contains(o.easy.GetDescription(), host.Screen());

        eObjective old = o.hard.type;
        host.Run("click HARD CRATE");
        // Skipping the hard mission and confirming redraws its type, leaves 2500 cash and saves it
        // under Objectives_hard, whose stored text starts with the mission's name.
        host.Tap("MissionBuyPopup.SkipMissionButtonClick");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.NotEqual(old, o.hard.type);
        Assert.Equal(2500, Profile.Instance.CurrentSc);
        Assert.StartsWith(o.hard.name, ProtectedPlayerPrefs.GetString("Objectives_hard"));

        host.Run("click EASY CRATE");
        host.Tap("MissionBuyPopup.BuyMissionButtonClick");
        host.Tap("PopupCanvas.PositiveEvent");
        // Buying the easy mission without enough gold is refused and leaves it incomplete; after
        // 200 more gold the same purchase completes it and leaves 60 gold.
        Assert.Contains("enough gold", host.Screen());
        Assert.False(o.easy.completed);
        host.Tap("PopupCanvas.NegativeEvent");
        Profile.Instance.AddGold(200);
        host.Run("click EASY CRATE");
        host.Tap("MissionBuyPopup.BuyMissionButtonClick");
        host.Tap("PopupCanvas.PositiveEvent");
        host.Run("frames 2");
        Assert.True(o.easy.completed);
        Assert.Equal(60, Profile.Instance.CurrentGold);

        o.medium.DebugComplated();
        o.hard.DebugComplated();
        host.Tap("MissionCanvas.StartMissionGameMode");
        // With all three missions complete, starting shows the all-done popup instead of a race.
        Assert.Contains("ALL MISSIONS DONE", host.Screen());
        host.Tap("PopupCanvas.PositiveEvent");
        // Rerolls alternate hard and medium until the cash runs out: the last one is refused for
        // cash with the balance at 0.
        foreach (string tile in new[] { "HARD CRATE", "MEDIUM CRATE", "HARD CRATE", "MEDIUM CRATE" })
        {
            host.Run("click " + tile);
            host.Tap("MissionBuyPopup.SkipMissionButtonClick");
            host.Tap("PopupCanvas.PositiveEvent");
        }
        Assert.Contains("enough cash", host.Screen());
        Assert.Equal(0, Profile.Instance.CurrentSc);
        host.Tap("PopupCanvas.NegativeEvent");
        host.Tap("MissionCanvas.StartMissionGameMode");
        Assert.Equal(eGameMode.eGM_Mission, GameMode.gameMode);
        Assert.Equal("Harbor", TuningManager.currentTrack.PrefabName);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingCanvas>());
    }

    [Fact]
    public void DailyActivitiesClaimRenewForGoldOrVideoAndCountDown()
    {
        using GameHost host = TestHost.Guest();
        host.Tap("MainMenuCanvas.ShowTasks");
        Objectives o = Objectives.Instance;
        Profile p = Profile.Instance;
        Assert.Contains(o.dailyMission1.GetDescription(), host.Screen());
        Assert.Contains("05:59:", host.Screen());

        // Missions are compared through the joined text of all three, so a change in any one of
        // them shows.
        string old = o.dailyMission1.ToString() + o.dailyMission2 + o.dailyMission3;
        host.Tap("DailyMissionWidget.NewDailyMissions");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.Equal(55, p.CurrentGold);
        Assert.NotEqual(old, o.dailyMission1.ToString() + o.dailyMission2 + o.dailyMission3);

        p.dailyMisssionsReward = DailyMisssionsReward.Sc;
        p.dailyMisssionsRewardCount = 50000;
        o.dailyMission1.DebugComplated();
        o.dailyMission2.DebugComplated();
        o.dailyMission3.DebugComplated();
        host.Tap("DailyMissionWidget.NewDailyMissions");
        // The claim adds the 50000 cash reward set above, so the balance before was 3500; it also
        // sets dailyMissionClaim and starts the next countdown.
        Assert.Equal(53500, p.CurrentSc);
        Assert.True(ProtectedPlayerPrefs.GetBool("dailyMissionClaim"));
        Assert.Contains("NEW REWARD IN: 05:59:", host.Screen());

        // Renewing by video clears both the claimed flag and the completion.
        host.Tap("DailyMissionWidget.NewDailyMissionsVideo");
        Assert.False(p.dailyMissionClaimed);
        Assert.False(o.DailyMissionCompleted);

        o.dailyMission1.DebugComplated();
        o.dailyMission2.DebugComplated();
        o.dailyMission3.DebugComplated();
        host.Tap("DailyMissionWidget.NewDailyMissions");
        // After a second claim, 50 gold is spent; the gold renewal that follows is refused and the
        // missions stay completed.
        p.SpendGold(50);
        host.Tap("DailyMissionWidget.NewDailyMissions");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.Contains("enough gold", host.Screen());
        Assert.True(o.DailyMissionCompleted);
        host.Tap("PopupCanvas.NegativeEvent");
        host.Tap("DailyMissionCanvas.BackToMain");
        Assert.Contains("[MISSIONS]", host.Screen());
        Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("BlisterForSC"));
    }

    [Fact]
    public void TrackListBuysTracksClaimsATaskAndRacesTheBoughtTrack()
    {
        using GameHost host = TestHost.Guest();
        Profile p = Profile.Instance;
        // Claiming the forced-complete task raises cash from 3500 to 7500, the 4000 given to the
        // mission, and marks it Received.
        TrackMission.trackMissions["Harbor Speedway"] = new TrackMission(6000, 4000, TrackMissionState.Complete);
        host.Tap("MainMenuCanvas.ShowEndlessCanvas");
        host.Help();
        Assert.Contains("Complete 10 more track tasks or unlock with gold.", host.Screen());
        host.Run("click ClaimButton");
        Assert.Equal(7500, p.CurrentSc);
        Assert.Equal(TrackMissionState.Received, ((TrackMission)TrackMission.trackMissions["Harbor Speedway"]).State);

        host.Run("click PurchaseButton");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.Equal(10, p.CurrentGold);
        Assert.True(TuningManager.Tracks[1].IsActive);

        // Clearing ActiveTracks and reloading TrackMission locks the track again; the purchase is
        // then priced in cash, refused at 7500 and accepted once 17500 more makes exactly 25000,
        // leaving 0.
        ProtectedPlayerPrefs.SetString("ActiveTracks", "");
        ProtectedPlayerPrefs.SetInt("TMCounter", 10);
        TrackMission.Load();
        host.Tap("TrackSelectionCanvas.BackToMain");
        host.Tap("MainMenuCanvas.ShowEndlessCanvas");
        host.Run("frames 1");
        host.Run("click PurchaseButton");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.Contains("enough cash", host.Screen());
        host.Tap("PopupCanvas.NegativeEvent");
        p.AddSc(17500);
        host.Run("click PurchaseButton");
        host.Tap("PopupCanvas.PositiveEvent");
        Assert.Equal(0, p.CurrentSc);
        Assert.True(TuningManager.Tracks[1].IsActive);

        // Ten fewer fuel refuses the start; one fuel back lets it through, spending that one to
        // reach 0, in infinite mode on the Canyon scene.
        Profile.Energy.Decrease(10);
        host.Tap("TrackSelectionCanvas.StartTrack");
        Assert.Contains("OUT OF FUEL", host.Screen());
        host.Tap("PopupCanvas.NegativeEvent");
        Profile.Energy.Increse(1);
        host.Run("click Deselected");
        host.Tap("TrackSelectionCanvas.StartTrack");
        host.Run("frames 30");
        Assert.Equal(0, Profile.Energy.Charge);
        Assert.Equal(eGameMode.eGM_Infinite, GameMode.gameMode);
        Assert.Equal("Canyon", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(GameMode.Instance);
    }

    [Fact]
    public void EventScreenShowsBestAndRankTiersAndStartsARaceWithBoosters()
    {
        using GameHost host = TestHost.Guest(EventScores("\"a\":{\"nickName\":\"A\",\"score\":20000},\"b\":{\"nickName\":\"B\",\"score\":12000},\"c\":{\"nickName\":\"C\",\"score\":7000}"));
        Profile p = Profile.Instance;
        SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
        // An event whose track is none of the tracks: its start still answers (the race falls back
        // on the first track).
        var trackName = typeof(SponsorEvent).GetField("trackName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        trackName.SetValue(evt, "Nowhere");
        host.Tap("MainMenuCanvas.ShowEventCanvas");
        host.Run("frames 10");
        host.Help();
        host.Tap("EventCanvas.StartEvent");
        Assert.Contains("NO EVENT TICKETS", host.Screen());
        host.Tap("PopupCanvas.NegativeEvent");
        host.Tap("EventCanvas.BackToMenu");
        trackName.SetValue(evt, "Harbor");
        host.Tap("MainMenuCanvas.ShowEventCanvas");
        host.Run("frames 10");
        string screen = host.Screen();
        Assert.Contains("Harbor Night Cup", screen);
        // The race panel shows a best of 0 yd, the third daily reward's label and the top daily
        // threshold, 15,000 yd.
        Assert.Contains("0 yd", screen);
        Assert.Contains("[" + evt.DailyRewards[2].NameID + "]", screen);
        Assert.Contains("15,000 yd", screen);
        host.Tap("EventCanvas.OnRewardPanelActivate");
        host.Run("frames 10");
        Assert.Contains("20,000 yd", host.Screen());
        Assert.Contains("12,000 yd", host.Screen());

        host.Tap("EventCanvas.OnRacePanelActivate");
        host.Tap("EventCanvas.OnDailyRewardClick 1");
        // Clicking daily reward 1 opens its card panel, showing that reward instead of the best
        // distance.
        Assert.DoesNotContain("YOUR BEST", host.Screen());
        Assert.Contains(evt.DailyRewards[1].NameID, host.Screen());
        host.Tap("EventCanvas.OnCardPanelBack");
        host.Tap("EventCanvas.StartEvent");
        Assert.Contains("NO EVENT TICKETS", host.Screen());
        host.Tap("PopupCanvas.NegativeEvent");
        p.monsterTickets = 1;
        host.Tap("EventCanvas.StartEvent");
        // One ticket opens the booster screen; pack 4 sets fuelBooster to 0.05 and shows 5,000,
        // and after twelve StepTime presses the race has started, taking the ticket and leaving
        // 1500 cash.
        host.Tap("EventBoosterCanvas.AddPack 4");
        Assert.Equal(0.05f, Tuning.fuelBooster);
        Assert.Contains("5,000", host.Screen());
        for (int i = 0; i < 12; i++)
            host.Run("press EventBoosterCanvas.StepTime");
        host.Run("frames 1");
        Assert.Equal(eGameMode.eGM_Event, GameMode.gameMode);
        Assert.Equal(0, (int)p.monsterTickets);
        Assert.Equal(1500, p.CurrentSc);
        Assert.NotNull(evt.RunningEventData);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingCanvas>());
    }

    [Fact]
    public void EventRankTiersReadTheServersScoresOnADecimalCommaDevice()
    {
        using GameHost host = TestHost.Guest(EventScores("\"a\":{\"nickName\":\"A\",\"score\":20000.5},\"b\":{\"nickName\":\"B\",\"score\":12000.25}"));
        host.Tap("MainMenuCanvas.ShowEventCanvas");
        host.Run("frames 10");
        host.Help();
        // The reward panel is opened inside de-DE, a decimal-comma culture; 20000.5 shows as
        // "20.000", with the German group separator and no fraction.
        TestHost.InCulture(new CultureInfo("de-DE"), () =>
        {
            host.Tap("EventCanvas.OnRewardPanelActivate");
            host.Run("frames 10");
            Assert.Contains("20.000 yd", host.Screen());
            Assert.Contains("12.000 yd", host.Screen());
        });
    }

    [Fact]
    public void EventRaceFinishPaysCardsUploadsTheScoreAndTheEventEndPaysTheRank()
    {
        string data = TestHost.NewFolder();
        using (GameHost host = TestHost.Guest(data))
        {
            SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
            evt.StartRuningEvent();
            // 9000 passes the 3000 and 8000 thresholds but not 15000, so the finish returns two
            // daily rewards.
            Assert.Equal(2, evt.FinishRuningEvent(9000).Count);
            // notRewardedEvents holds leaderboard ids each ended by ';'; SaveProfile writes it
            // into the folder so the next host finds the event unrewarded.
            Profile.Instance.notRewardedEvents += evt.LeaderboardID + ";";
            SetupManager.Instance.SaveProfile();
            host.Run("frames 10");
            Assert.Contains("\"score\":9000", host.Server.Read("Leaderboards/Event_HarborNight/" + FirebaseManager.Instance.UserID));
            host.Tap("MainMenuCanvas.ShowEventCanvas");
            host.Run("frames 10");
            host.Help();
            Assert.Contains("9,000 yd", host.Screen());
            // Two screen lines reading CLAIMED match the two tiers paid.
            Assert.Equal(2, host.Screen().Split('\n').Count(l => l.Trim() == "CLAIMED"));
        }
        // The second host reopens the same folder with the clock moved far ahead, where the
        // results popup for the unrewarded event appears.
        double hours = (new System.DateTime(2036, 1, 2) - System.DateTime.UtcNow).TotalHours;
        using (GameHost host = TestHost.Start(data, clockAhead: hours))
        {
            host.Run("frames 60");
            Assert.Contains("EVENT RESULTS", host.Screen());
            Assert.Contains("LEADER", host.Screen());
            host.Tap("EventRewardPopup.Claim");
            // Claiming pays gold, removes the event from notRewardedEvents and closes the popup.
            Assert.Equal(110, Profile.Instance.CurrentGold);
            Assert.DoesNotContain("Event_HarborNight", ProtectedPlayerPrefs.GetString("notRewardedEvents"));
            Assert.DoesNotContain("EVENT RESULTS", host.Screen());
        }
    }

    [Fact]
    public void TrackEventAndTrailerScreensShowTheirHelpOnTheFirstVisitOnly()
    {
        // The missions showed theirs in the first run.
        using GameHost host = TestHost.Guest();
        // Each tuple names the main-menu method that opens a screen, the tap that leaves it, and
        // '|'-separated fragments that must all be in the first visit's help; a second visit must
        // show none.
        foreach ((string open, string back, string help) in new[] {
            ("ShowEndlessCanvas", "TrackSelectionCanvas.BackToMain", "Challenge Mode|Tap a track|Every track has a task|costs one fuel"),
            ("ShowEventCanvas", "EventCanvas.BackToMenu", "Event game mode|Your best distance|Reach these distances|what each rank wins"),
            ("ShowTrailer", "VendingTrailer.BackToMain", "Trailer|fills with cash|Upgrade the trailer") })
        {
            host.Tap("MainMenuCanvas." + open);
            string seen = host.Help();
            Assert.All(help.Split('|'), text => Assert.Contains(text, seen));
            host.Tap(back);
            host.Help();
            host.Tap("MainMenuCanvas." + open);
            Assert.Empty(host.Help());
            host.Tap(back);
        }
    }

    [Fact]
    public void ObjectiveDrawsRepeatNoCurrentOrRecentTypeAndDailyMissionsDiffer()
    {
        using GameHost host = TestHost.Guest();
        Objectives o = Objectives.Instance;
        for (int i = 0; i < 40; i++)
        {
            // i % 3 cycles the difficulty values 0, 1 and 2; the ternary below picks easy and
            // medium by name and treats anything else as hard.
            var d = (eObjectiveDifficulty)(i % 3);
            // The banned list is built before the skip: the recent types plus all three current
            // types.
            var banned = new System.Collections.Generic.List<eObjective>(Objectives.lastTypes) { o.easy.type, o.medium.type, o.hard.type };
            o.SkipObjective(d);
            Assert.DoesNotContain((d == eObjectiveDifficulty.easy ? o.easy : d == eObjectiveDifficulty.medium ? o.medium : o.hard).type, banned);
            Assert.True(Objectives.lastTypes.Count <= 5);
            o.SkipObjective(eObjectiveDifficulty.daily);
            Assert.Equal(3, new[] { o.dailyMission1.type, o.dailyMission2.type, o.dailyMission3.type }.Distinct().Count());
        }
    }

    [Fact]
    public void DailyMissionsRollOverOnASixHourGrid()
    {
        using GameHost host = TestHost.Guest();
        Profile p = Profile.Instance;
        Objectives o = Objectives.Instance;
        string old = o.dailyMission1.ToString() + o.dailyMission2 + o.dailyMission3;
        p.dailyMissionClaimed = true;
        // 5.9 hours back is short of the six-hour mark, so the claim stands and about six minutes
        // remain, giving hour 0.
        p.dailyMissionstartTime = SetupManager.ServerTime.AddHours(-5.9).Ticks;
        host.Run("frames 1");
        Assert.True(p.dailyMissionClaimed);
        Assert.Equal(0, p.dailyCounter.Hour);

        // 14 hours back lies between the 12- and 18-hour marks, so the claim is cleared and the
        // missions redrawn; the next frame counts just under four hours to the 18-hour mark, so
        // hour 3.
        p.dailyMissionstartTime = SetupManager.ServerTime.AddHours(-14).Ticks;
        host.Run("frames 1");
        Assert.False(p.dailyMissionClaimed);
        Assert.NotEqual(old, o.dailyMission1.ToString() + o.dailyMission2 + o.dailyMission3);
        host.Run("frames 1");
        Assert.Equal(3, p.dailyCounter.Hour);
    }

    [Fact]
    public void TrackMissionsRefreshOnTheHalfDay()
    {
        using GameHost host = TestHost.Guest();
        System.DateTime start = new System.DateTime(ProtectedPlayerPrefs.GetLong("TMStartTime"));
        // The saved start sits on a 12-hour boundary, on the hour, no later than server time and
        // less than 12 hours back.
        Assert.True(start.Hour % 12 == 0 && start.Minute == 0 && start <= SetupManager.ServerTime && SetupManager.ServerTime - start < System.TimeSpan.FromHours(12));
        TrackMission.trackMissions["Harbor Speedway"] = new TrackMission(6000, 4000, TrackMissionState.Received);
        ProtectedPlayerPrefs.SetLong("TMStartTime", start.AddHours(-12).Ticks);
        // GetNextMissionTime does the refresh itself: with the start a whole period back it
        // returns zero or less, and the same call moves the start to the current half-day and
        // resets the task to Incomplete, so the next call is positive.
        Assert.True(TrackMission.GetNextMissionTime().TotalSeconds <= 0);
        Assert.Equal(start.Ticks, ProtectedPlayerPrefs.GetLong("TMStartTime"));
        Assert.Equal(TrackMissionState.Incomplete, ((TrackMission)TrackMission.trackMissions["Harbor Speedway"]).State);
        Assert.True(TrackMission.GetNextMissionTime() > System.TimeSpan.Zero);
    }

    [Fact]
    public void EventDailyTiersFollowTheThresholdsAndKeepTheBestOfTheDay()
    {
        using GameHost host = TestHost.Guest(clockAhead: TestHost.ToNoon);
        SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
        Assert.Equal(new float[] { 3000, 8000, 15000 }, evt.DailyRevardScores);
        host.Run("frames 10");
        evt.StartRuningEvent();
        // 2999 falls one short of the first tier, 3000, and pays nothing.
        Assert.Empty(evt.FinishRuningEvent(2999));
        Assert.Equal(0u, evt.DailyRewardLevel);
        host.Run("frames 10");
        evt.StartRuningEvent();
        // 8000 meets the second tier exactly and pays tiers one and two at once.
        Assert.Equal(2, evt.FinishRuningEvent(8000).Count);
        Assert.Equal(2u, evt.DailyRewardLevel);
        host.Run("frames 10");
        evt.StartRuningEvent();
        // A worse run pays nothing and keeps level 2, the day's best.
        Assert.Empty(evt.FinishRuningEvent(100));
        Assert.Equal(2u, evt.DailyRewardLevel);
        host.Run("frames 10");
        evt.StartRuningEvent();
        // 15000 pays only the third tier, since the first two were already paid today.
        Assert.Single(evt.FinishRuningEvent(15000));
        Assert.Equal(3u, evt.DailyRewardLevel);
    }

}
