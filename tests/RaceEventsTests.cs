using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[Collection("engine")]
public class RaceEventsTests
{
    /// <summary>A guest (past the tutorials by the debug panel's cheat, unless a new player is
    /// wanted) starts an endless race on the first track from the track list (or a mission race
    /// from the missions, or an event race with a ticket from the event screen), taps to start and drives on
    /// until the milestone has put the race in game. `before` runs in the main menu first.</summary>
    static GameHost Race(bool tutorialsDone = true, int seed = 1, bool mission = false, string data = null, Action<GameHost> before = null, bool sponsored = false)
    {
        GameHost host = TestHost.Guest(data);
        if (tutorialsDone)
        {
            host.Run("press MainMenuCanvas.ShowDebugPanel");
            host.Run("press DebugPanel.CompleteTutoriall");
            host.Run("press DebugPanel.Close");
        }
        before?.Invoke(host);
        host.Run(mission ? "press MainMenuCanvas.MissionsMode" : sponsored ? "press MainMenuCanvas.ShowEventCanvas" : "press MainMenuCanvas.ShowEndlessCanvas");
        host.Run("frames 10");
        host.Help();
        host.Run(mission ? "press MissionCanvas.StartMissionGameMode" : sponsored ? "press EventCanvas.StartEvent" : "press TrackSelectionCanvas.StartTrack");
        for (int i = 0; sponsored && i < 12; i++)
            host.Run("press EventBoosterCanvas.StepTime");
        Random.InitState(seed);
        host.Run("frames 30");
        host.Run("tap 540 960");
        host.Run("frames 130");
        for (int f = 0; f < 30 && GameMode.Instance.state != GameMode.eState.ingame; f++)
            host.Run("frames 10");
        Assert.Equal(GameMode.eState.ingame, GameMode.Instance.state);
        return host;
    }

    /// <summary>A mission race with these three missions.</summary>
    static GameHost MissionRace(Objective easy, Objective medium, Objective hard)
        => Race(mission: true, before: h => (Objectives.Instance.easy, Objectives.Instance.medium, Objectives.Instance.hard) = (easy, medium, hard));

    /// <summary>Seconds until the player reaches the next car of that lane (1..3), a wreck as if it
    /// stood.</summary>
    static float Room(int lane)
    {
        GameMode game = GameMode.Instance;
        float z = game.car.transform.position.z, v = game.car.GetBody().velocity.z;
        return game.spawnManager.traffic.Where(c => Mathf.Abs(c.transform.position.x - game.allLanes[lane].position) < 2.5f && c.transform.position.z > z - 6f)
            .Select(c => (c.transform.position.z - z - 5f) / Mathf.Max(1f, v - (c.IsCrashed() ? 0f : c.GetBody().velocity.z))).DefaultIfEmpty(99f).Min();
    }

    /// <summary>Drives by taps until `until`, as a player would: toward the lane with the most room
    /// (lane `to`, or the signed escape lane in an accident, when it has room), one lane at a time
    /// and only where there is room; to the pit lane (0) by a tap left from lane 1.</summary>
    static void Drive(GameHost host, Func<bool> until, int to = -1)
    {
        GameMode game = GameMode.Instance;
        for (int f = 0; !until(); f++)
        {
            Assert.True(f < 1500 && game.gameOverReasonTemp == GameMode.eGameOverReason.None, "the race did not get there: " + game.gameOverReasonTemp);
            CarControl_Player control = game.carcontrol;
            int lane = control.currentLane;
            if (!control.laneChangeInProgress() && lane > 0)
            {
                int want = game.GetAccidentHeppening() ? game.escapeLane + 1 : to == 0 ? 1 : to;
                int target = want > 0 && Room(want) > 0.5f ? want : Room(lane) > 3f ? lane : new[] { 1, 2, 3 }.OrderByDescending(Room).First();
                if (to == 0 && lane == 1)
                    target = 0;
                int step = lane + Math.Sign(target - lane);
                if (step != lane && Room(step) > 1f)
                    host.Run(step < lane ? "touch 100 900 Began" : "touch 1000 900 Began");
            }
            host.Run("frames 1");
        }
    }

    [Fact]
    public void D3_PitEntranceOpensOnItsLapHeldButtonsFillTheGaugesAndThePitStopCountsTheLap()
    {
        using GameHost host = Race();
        GameMode game = GameMode.Instance;
        SplineModePIT pit = SplineModePIT.Instance;
        // The debug panel's god mode keeps the long drive to the pit from ending in a crash.
        DebugPanel.god_mode = true;
        Tuning tuning = game.tuning;
        CameraManager cameras = CameraManager.Instance;

        // The pit opens on the lap the fuel use sets; the laps before it are skipped here.
        int pitLap = pit.GetNextPitActivationLap();
        Assert.True(pitLap > game.lap);
        Assert.False(pit.firstCheckpoint.gameObject.activeSelf);
        game.lap = pitLap;
        host.Run("frames 1");
        Assert.True(pit.firstCheckpoint.gameObject.activeSelf);
        Assert.Equal(3, Object.FindObjectsOfType<PitSignsAdjust>().Length);

        Drive(host, () => game.splinecar.GetPitInDistance() < 300f);
        Assert.Contains("PIT IN", host.Screen());

        // From the inside lane a tap left takes the car into the pit lane by the signs.
        Drive(host, () => game.carcontrol.GetPit(), 0);
        Assert.StartsWith("DriveInPitCamera", cameras.GetActiveCamera().name);
        while (!game.IsInThePit())
            host.Run("frames 1");
        Assert.StartsWith("PitCamera", cameras.GetActiveCamera().name);
        string screen = host.Screen();
        Assert.Contains("FUEL", screen);
        Assert.Contains("REPAIR", screen);

        // Each held button fills its gauge at the tuning table's rate per second with its booster (the
        // gauges set low and the race stopped, as the pit lesson does), up to full.
        tuning.SetGasStateForTutorial();
        tuning.SetTireStateForTutorial();
        tuning.SetBodyStateForTutorial();
        float gas = tuning.gasState, tyres = tuning.tireState, body = tuning.damageState;
        (Tuning.refuelBooster, Tuning.repairBooster, Time.timeScale) = (0.5f, 1f, 0f);
        foreach (string button in new[] { "FuelButton", "TyresButton", "RepairButton" })
        {
            host.Run("hold " + button);
            host.Run("frames 15");
            host.Run("release " + button);
            host.Run("frames 1");
        }
        TuningManager rates = TuningManager.Instance;
        Assert.Equal(gas + 0.5f * rates.gasRefuelSpeed * 1.5f, tuning.gasState, 3);
        Assert.Equal(tyres + 0.5f * rates.tireRepairSpeed, tuning.tireState, 3);
        Assert.Equal(body + 0.5f * rates.damageRepair * 2f, tuning.damageState, 3);
        // The stop's totals add up what each held button gave.
        Assert.Equal(tuning.gasState - gas, tuning.allRefuelDelta, 3);
        Assert.Equal(tuning.tireState - tyres, tuning.allTirechangeDelta, 3);
        foreach (string button in new[] { "FuelButton", "TyresButton", "RepairButton" })
        {
            host.Run("hold " + button);
            host.Run("frames 90");
            host.Run("release " + button);
        }
        Assert.Equal((1f, 1f, 1f), (tuning.gasState, tuning.tireState, tuning.damageState));
        Assert.Equal((0f, 0f, 0f), (tuning.refuelDelta, tuning.tirechangeDelta, tuning.repairDelta));
        Time.timeScale = 1f;

        // The car drives out, rejoins in the inside lane and the pit lane counts the lap.
        while (game.splinecar.InPit())
            host.Run("frames 1");
        host.Run("frames 20");
        Assert.Equal("RacingRig", cameras.GetActiveCamera().name);
        Assert.Equal((pitLap + 1, 1, 1), (game.lap, game.raceStats.pit_lane_used, game.carcontrol.currentLane));
        Assert.False(pit.firstCheckpoint.gameObject.activeSelf);
        Assert.True(pit.GetNextPitActivationLap() > game.lap);
    }

    [Fact]
    public void D4_AnAccidentAheadSignsTheEscapeLanePassingThroughItIsSafeAndAWreckHitWrecksTheEngine()
    {
        using GameHost host = Race();
        GameMode game = GameMode.Instance;
        RoadSignController signs = game.car.GetComponent<RoadSignController>();

        // The accident lap is drawn before the pit lap; the lap before it is skipped here. The debug
        // panel's god mode keeps a hit in the traffic from ending the race.
        DebugPanel.god_mode = true;
        game.SetNextAccidentActivation(1);
        game.StepLapCounter(false);
        host.Run("frames 2");
        Assert.True(game.GetAccidentHeppening());
        Assert.NotEmpty(game.accident_cars);
        Assert.All(game.accident_cars, c => Assert.True(c.IsCrashed() && c.carControl.currentLane != game.escapeLane));
        Assert.DoesNotContain(game.spawnManager.traffic, c => c.IsCrashed() && c.carControl.currentLane == game.escapeLane);
        // The escape lane's sign is yellow (green once its way is clear), the others red (or green
        // with it).
        Assert.True(signs.ActiveAccidentSigns);
        Assert.All(signs.roadsigns.Where((s, i) => i != game.escapeLane), s => Assert.NotEqual(RoadSignState.yellow, s.state));
        Assert.NotEqual(RoadSignState.red, signs.roadsigns[game.escapeLane].state);

        // Following the signs through the escape lane, no wreck is hit (outside it a wreck costs the
        // engine, see the rules) and the accident is over once passed.
        int wrecksHit = 0;
        CarPhysics.accidentFailed += () => wrecksHit++;
        bool entered = false, green = false;
        Drive(host, () =>
        {
            entered |= game.AccidentCollider.inCollider;
            green |= signs.roadsigns[game.escapeLane].state == RoadSignState.green;
            return !game.GetAccidentHeppening();
        });
        Assert.True(entered && green);
        Assert.Equal(0, wrecksHit);
        host.Run("frames 2");
        Assert.False(signs.ActiveAccidentSigns);

        // Staying behind a wreck of the next accident instead: the hit costs the engine.
        DebugPanel.god_mode = false;
        game.SetNextAccidentActivation(1);
        game.StepLapCounter(false);
        host.Run("frames 2");
        Keep(host, game.accident_cars[0].carControl.currentLane + 1, () => game.gameOverReasonTemp != GameMode.eGameOverReason.None);
        Assert.Equal((GameMode.eGameOverReason.Piston, 1), (game.gameOverReasonTemp, wrecksHit));
    }

    [Fact]
    public void D7_MissionObjectivesAdvanceAreAnnouncedOnceAndAllThreeDoneFinishTheRace()
    {
        using GameHost host = MissionRace(new Objective { type = eObjective.lanechange, difficulty = eObjectiveDifficulty.easy, target = 2, format = "Change lanes {0} times" },
            new Objective { type = eObjective.overtake, difficulty = eObjectiveDifficulty.medium, target = 3, format = "Overtake {0} cars" },
            new Objective { type = eObjective.distance, difficulty = eObjectiveDifficulty.hard, target = 400, format = "Drive {0} yards" });
        Objectives objectives = Objectives.Instance;
        GameMode game = GameMode.Instance;
        DebugPanel.god_mode = true;
        Assert.Contains("Drive 400 yards (", host.Screen());
        int completions = 0;
        Objective.missionCompleted += () => completions++;

        // The objectives advance with the race; each one done is announced once and stops at its target.
        var announced = new System.Collections.Generic.List<string>();
        string shown = "";
        Func<bool> announce = () =>
        {
            string screen = host.Screen();
            string[] lines = screen.Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains("MISSION COMPLETED"));
            string now = at < 0 ? "" : lines[at + 1];
            if (now != shown && now != "")
                announced.Add(now);
            shown = now;
            return game.gameOverReasonTemp != GameMode.eGameOverReason.None;
        };
        Drive(host, announce);
        Assert.True(objectives.easy.completed && objectives.medium.completed && objectives.hard.completed);
        Assert.Equal(3, completions);

        // All three done ends the mission race as finished.
        Assert.Equal(GameMode.eGameOverReason.Finished, game.gameOverReasonTemp);
        Assert.Contains("Drive 400 yards (400/400)", host.Screen());
        for (int f = 0; f < 400; f++)
        {
            host.Run("frames 1");
            announce();
        }
        foreach (string objective in new[] { "Change lanes 2 times", "Overtake 3 cars", "Drive 400 yards" })
            Assert.Single(announced, a => a.Contains(objective));
        Assert.Equal((2f, 3f, 400f), (objectives.easy.progress, objectives.medium.progress, objectives.hard.progress));

        // Its results offer to double the total it paid: the money boost is not paid for, so nothing
        // changes; a watched video doubles it.
        host.Run("tap 540 960");
        host.Run("frames 90");
        int paid = Profile.Instance.CurrentSc;
        int won = int.Parse(System.Text.RegularExpressions.Regex.Match(host.Screen(), @"TOTAL\n\s+([\d,]+)").Groups[1].Value.Replace(",", ""));
        host.Tap("ResultsCanvas.BuyCoinDublerItem");
        Assert.Equal(paid, Profile.Instance.CurrentSc);
        host.Tap("ResultsCanvas.DoubleCoins");
        Assert.Equal(paid + won, Profile.Instance.CurrentSc);
        Assert.DoesNotContain("[DOUBLE CASH (VIDEO)]", host.Screen());
    }

    [Fact]
    public void D7_AHitStartsEveryNoCollisionObjectiveAgain()
    {
        using GameHost host = MissionRace(new Objective { type = eObjective.lanechange, difficulty = eObjectiveDifficulty.easy, target = 100, format = "Change lanes {0} times" },
            new Objective { type = eObjective.distance, difficulty = eObjectiveDifficulty.medium, target = 9000, noCollision = true, format = "Drive {0} yards without a hit" },
            new Objective { type = eObjective.distance, difficulty = eObjectiveDifficulty.hard, target = 9500, noCollision = true, format = "Drive {0} yards without any hit" });
        Objectives objectives = Objectives.Instance;
        GameMode game = GameMode.Instance;
        // Kept in its lane, the car runs into the car ahead; both yards objectives start again.
        for (int f = 0; f < 1200 && game.raceStats.hits == 0; f++)
            host.Run("frames 1");
        Assert.True(game.raceStats.hits > 0 && game.raceStats.YardDistance > 50f);
        host.Run("frames 1");
        Assert.True(objectives.medium.progress < 5f && objectives.hard.progress < 5f, objectives.medium.progress + " " + objectives.hard.progress);
    }

    [Fact]
    public void D7_EndlessRaceCompletesTheTrackTaskItReachesAndFriendMarkersShowTheNextFriend()
    {
        // Two of the Facebook stand-in's friends have best distances on the server.
        string data = TestHost.NewFolder();
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "server"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(data, "server", "database.json"),
            "{\"Leaderboards\":{\"facebook\":{\"100000000000002\":{\"nickName\":\"Anna Rider\",\"score\":700},\"100000000000003\":{\"nickName\":\"Ben Torque\",\"score\":300}}}}");
        TrackMission task = new TrackMission(500, 1500, TrackMissionState.Incomplete);
        using GameHost host = Race(data: data, before: h =>
        {
            h.Run("click OPTIONS");
            h.Run("click FacebookButton");
            h.Run("frames 5");
            h.Run("click BACK");
            h.Run("frames 2");
            foreach (RaceTrack track in TuningManager.Tracks)
                TrackMission.trackMissions[track.NameID] = task;
        });
        GameMode game = GameMode.Instance;
        DebugPanel.god_mode = true;
        Slider nextFriend = Object.FindObjectOfType<FacebookFriendProgress>().GetComponent<Slider>();

        // The next friend up is marked on the road and on the HUD; passed, the next one is.
        host.Run("frames 2");
        Assert.Contains("Ben Torque 300 yd", host.Screen());
        Assert.Equal(300f, nextFriend.maxValue);
        Drive(host, () => game.raceStats.YardDistance > 320f);
        host.Run("frames 1");
        Assert.DoesNotContain("Ben Torque", host.Screen());
        Assert.Contains("Anna Rider 700 yd", host.Screen());
        Assert.Equal(700f, nextFriend.maxValue);

        // Past the track task's distance, the race's end completes it and pays it out later.
        Drive(host, () => game.raceStats.YardDistance > 520f);
        Assert.Contains("Reach 500 yards (5", host.Screen());
        DebugPanel.god_mode = false;
        Tuning.fuelBooster = -5000f;
        host.Run("frames 3");
        Assert.Equal(GameMode.eGameOverReason.Gas, game.gameOverReasonTemp);
        Tuning.fuelBooster = 0f;
        host.Run("frames 100");
        host.Run("tap 540 960");
        host.Run("frames 60");
        Assert.Equal(TrackMissionState.Complete, task.State);
        Assert.Contains("500:1500:" + (int)TrackMissionState.Complete, Protection.ProtectedPlayerPrefs.GetString("TM" + TuningManager.currentTrack.NameID));
    }

    /// <summary>Plays as a new player until `until`: a paused lesson box is tapped away after its
    /// second, the pit button a lesson names is held, the overtake lesson's arrows are waited for
    /// (the car keeps its lane unless a hit is half a second away) and followed, and otherwise the
    /// car is driven as Drive does. Returns all the screens seen.</summary>
    static string Learn(GameHost host, Func<bool> until, int to = -1)
    {
        GameMode game = GameMode.Instance;
        string seen = "";
        var held = new System.Collections.Generic.List<string>();
        for (int f = 0; !until(); f++)
        {
            Assert.True(f < 2000, "the lesson did not get there");
            string screen = host.Screen();
            seen += screen;
            foreach (var (icon, button) in new[] { ("FUEL icon", "FuelButton"), ("TIRE icon", "TyresButton"), ("REPAIR icon", "RepairButton") })
            {
                if (screen.Contains(icon) && !held.Contains(button))
                {
                    host.Run("hold " + button);
                    held.Add(button);
                }
                else if (!screen.Contains(icon) && held.Remove(button))
                    host.Run("release " + button);
            }
            if (Time.timeScale == 0f && held.Count == 0)
            {
                host.Run("frames 31");
                host.Run("tap 540 960");
            }
            else if (screen.Contains("TAP LEFT") || screen.Contains("TAP RIGHT"))
            {
                if (!game.carcontrol.laneChangeInProgress())
                    host.Run(screen.Contains("TAP LEFT") ? "touch 100 900 Began" : "touch 1000 900 Began");
                host.Run("frames 1");
            }
            else if (CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Overtake && Room(game.carcontrol.currentLane) > 0.5f)
                host.Run("frames 1");
            else
            {
                int frames = 0;
                Drive(host, () => frames++ > 0, to);
            }
        }
        return seen;
    }

    [Fact]
    public void D8_ANewPlayerLearnsOvertakingAccidentsAndThePitThenGetsAHintAndSkipEndsTheLessons()
    {
        using GameHost host = Race(tutorialsDone: false);
        GameMode game = GameMode.Instance;
        Func<int, bool> flag = i => Profile.Instance.tutorials[i];
        Assert.NotNull(CanvasManager.Instance.IngameTutorialCanvas);
        // The debug panel's god mode keeps the lessons' drive from ending in a crash.
        DebugPanel.god_mode = true;

        // Overtaking: the lesson points left or right past the next car until five are overtaken,
        // on both sides.
        string seen = Learn(host, () => flag(2));
        Assert.Contains("TAP LEFT", seen);
        Assert.Contains("TAP RIGHT", seen);

        // An accident (its lap skipped to): the lesson explains the signs (it stops the race for
        // that unless the player is already in the green escape lane) and is done once the
        // escape lane has led past; an accident passed otherwise leaves it for the next one.
        bool accident = false, taught = false;
        for (int tries = 0; !flag(3) && tries < 3; tries++, accident = false)
        {
            game.SetNextAccidentActivation(1);
            game.StepLapCounter(false);
            seen += Learn(host, () =>
            {
                taught |= CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Accident;
                return flag(3) || ((accident |= game.GetAccidentHeppening()) && !game.GetAccidentHeppening());
            });
        }
        Assert.True(taught && flag(3));

        // The pit (its lap skipped to, past the finish line and well before the entrance): the
        // lesson shows the way in (on the first pit lap it meets, which a lap skipped to for an
        // accident may be), then each button in turn.
        seen += Learn(host, () => game.splinecar.GetPitInDistance() is > 600f and < 1500f);
        game.lap = SplineModePIT.Instance.GetNextPitActivationLap();
        seen += Learn(host, () => flag(4) && !game.splinecar.InPit(), 0);
        foreach (string lesson in new[] { "GREEN ARROWS", "FUEL icon", "TIRE icon", "REPAIR icon", "time you have for maintenance", "continue racing" })
            Assert.Contains(lesson, seen);
        Assert.Equal((true, true, true), (flag(2), flag(3), flag(4)));

        // The first crash after the lessons (kept in its lane into the next car) brings its hint,
        // which offers to skip the rest.
        DebugPanel.god_mode = false;
        Keep(host, game.carcontrol.currentLane, () => Time.timeScale == 0f);
        string screen = host.Screen();
        Assert.Contains("Every hit damages your car", screen);
        Assert.Contains("SKIP ALL TUTORIALS", screen);
        Assert.True(Profile.Instance.collidingTutorial);
        host.Run("press GuiTutorialManager.SkipTutorials");
        host.Run("frames 2");
        Assert.Null(CanvasManager.Instance.IngameTutorialCanvas);
        Assert.Equal(1f, Time.timeScale);
        Assert.All(Profile.Instance.tutorials, Assert.True);
        Assert.Equal(new string('1', 16), Protection.ProtectedPlayerPrefs.GetString("tutorials"));
    }

    [Fact]
    public void D8_TheOvertakeLessonCountsAMiddleCarPassedOnceThoughItsHintChangedSides()
    {
        using GameHost host = Race(tutorialsDone: false);
        GameMode game = GameMode.Instance;
        DebugPanel.god_mode = true;
        OvertakeTutorial lesson = null;
        for (int f = 0; f < 300 && (lesson = Object.FindObjectOfType<OvertakeTutorial>()) == null; f++)
            host.Run("frames 1");
        Assert.Equal(2, game.carcontrol.currentLane);
        // The next car in each lane, put ahead of the player in the middle lane: the side cars' gaps
        // beyond the middle car swap order (the hint points left, then right), then the middle car
        // falls behind: one overtake.
        CarPhysics[] cars = Enumerable.Range(0, 3).Select(game.spawnManager.GetClosestInlane).ToArray();
        Action<float, float, float> place = (left, middle, right) =>
        {
            float z = game.car.transform.position.z;
            foreach ((CarPhysics car, float ahead) in cars.Zip(new[] { left, middle, right }))
                car.transform.position = new Vector3(car.transform.position.x, car.transform.position.y, z + ahead);
            host.Run("frames 1");
        };
        var overtakes = typeof(OvertakeTutorial).GetField("overtakes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        int before = (int)overtakes.GetValue(lesson);
        place(50f, 40f, 45f);
        place(50f, 40f, 55f);
        place(50f, -10f, 55f);
        Assert.Equal(before + 1, (int)overtakes.GetValue(lesson));
    }

    [Fact]
    public void D8_AnObjectiveDoneWhileNoLessonRunsShowsTheMissionsPanelOnceUntilATap()
    {
        using GameHost host = Race(tutorialsDone: false, mission: true, before: h =>
        {
            bool[] t = Profile.Instance.tutorials;
            t[2] = t[4] = true;
            Objectives.Instance.easy = new Objective { type = eObjective.lanechange, difficulty = eObjectiveDifficulty.easy, target = 1, format = "Change lanes {0} times" };
        });
        Transform missions = CanvasManager.Instance.HudCanvas.transform.Find("Holder/Missions");
        string log = TestHost.Log(() =>
        {
            host.Run("touch 100 900 Began");
            for (int f = 0; f < 60 && Time.timeScale > 0f; f++)
                host.Run("frames 1");
            Assert.Contains("These are your missions", host.Screen());
            Assert.Equal("GreyPanel", missions.parent.name);
            host.Run("frames 45");
            host.Run("tap 540 960");
            host.Run("frames 40");
        });
        Assert.DoesNotContain("Exception", log);
        Assert.DoesNotContain("These are your missions", host.Screen());
        Assert.Equal(("Holder", 1f), (missions.parent.name, Time.timeScale));
        Assert.True(Profile.Instance.tutorials[6]);
        host.Tap("HUDCanvas.ShowPause");
        host.Tap("PauseCanvas.BackToMenu");
        host.Run("click YES");
        host.Run("frames 5");
        Assert.Equal('1', Protection.ProtectedPlayerPrefs.GetString("tutorials")[6]);
    }

    [Fact]
    public void C4_AnEventRaceShowsTheNextRewardCardItsYardsAndTheCardPassed()
    {
        using GameHost host = Race(sponsored: true, before: h => Profile.Instance.monsterTickets = 1);
        BaseTuning[] rewards = SponsoredEventManager.Instance.CurrentEvent.DailyRewards;
        DebugPanel.god_mode = true;
        Drive(host, () => GameMode.Instance.raceStats.YardDistance > 10f);
        string screen = host.Screen();
        Assert.Contains("NEXT REWARD AT\n        3,000\n        " + rewards[0].NameID + "\n", screen);
        Drive(host, () => GameMode.Instance.raceStats.YardDistance > 3000f);
        host.Run("frames 1");
        screen = host.Screen();
        Assert.Contains("8,000\n        " + rewards[1].NameID + "\n", screen);
        Assert.Contains("REWARD REACHED\n        " + rewards[0].NameID + "\n", screen);
        host.Run("frames 61");
        Assert.DoesNotContain("REWARD REACHED", host.Screen());
    }

    /// <summary>Taps over to that lane (1..3) and stays in it until `until`.</summary>
    static void Keep(GameHost host, int lane, Func<bool> until)
    {
        CarControl_Player control = GameMode.Instance.carcontrol;
        for (int f = 0; f < 900 && !until(); f++)
        {
            if (!control.laneChangeInProgress() && control.currentLane != lane)
                host.Run(lane < control.currentLane ? "touch 100 900 Began" : "touch 1000 900 Began");
            host.Run("frames 1");
        }
        Assert.True(until());
    }

    [Fact]
    public void RestartFromALessonRaceStartsACleanRace()
    {
        using GameHost host = Race(tutorialsDone: false);
        Tuning.fuelBooster = -5000f;
        host.Run("frames 3");
        Tuning.fuelBooster = 0f;
        host.Run("frames 100");
        host.Run("tap 540 960");
        host.Run("frames 60");

        // The last race's lessons end with it: nothing of them runs into the new race, and the start tap
        // only starts it.
        string log = TestHost.Log(() =>
        {
            host.Run("press ResultsCanvas.Restart");
            host.Run("frames 20");
            host.Run("tap 540 960");
            host.Run("frames 30");
        });
        Assert.DoesNotContain("Exception", log);
        Assert.Equal((GameMode.eState.intro, 2), (GameMode.Instance.state, GameMode.Instance.carcontrol.desiredLane));
        Assert.NotNull(CanvasManager.Instance.IngameTutorialCanvas);
    }

    [Fact]
    public void LessonsComeUntilTheirFlagsAreSetAndAHintShowsOnlyOnce()
    {
        // A player who had the lessons but not yet the hints still races with the lesson canvas;
        // none of the lessons starts again.
        using GameHost host = Race(tutorialsDone: false, before: h => { bool[] t = Profile.Instance.tutorials; t[2] = t[3] = t[4] = true; });
        GameMode game = GameMode.Instance;
        IngameTutorial lessons = CanvasManager.Instance.IngameTutorialCanvas;
        Assert.NotNull(lessons);
        host.Run("frames 5");
        Assert.Equal(IngameTutorial.eIngameTutorialSteps.eITS_Idle, lessons.GetStep());

        // Behind the slow cars of the right lane: drafting, a near miss and crashing each bring
        // their hint (with the race stopped) the first time only.
        var hints = new System.Collections.Generic.List<string>();
        int frames = 0;
        Keep(host, 3, () =>
        {
            if (Time.timeScale == 0f)
            {
                string screen = host.Screen();
                hints.Add(screen.Contains("drafting") ? "drafting" : screen.Contains("Every hit") ? "crash" : screen.Contains("Near Miss") ? "near miss" : screen);
                host.Run("frames 31");
                host.Run("tap 540 960");
            }
            return ++frames > 300 || game.gameOverReasonTemp != GameMode.eGameOverReason.None;
        });
        Assert.Equal(hints.Distinct(), hints);
        Assert.Contains("crash", hints);
        Assert.Contains("drafting", hints);
        Assert.True(game.raceStats.hits > 1 && Profile.Instance.collidingTutorial && Profile.Instance.draftingTutorial);
        Assert.Equal(IngameTutorial.eIngameTutorialSteps.eITS_Idle, lessons.GetStep());
    }
}
