using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class RaceTests
{
    /// <summary>A guest past the tutorials (the debug panel's cheat) starts an endless race on the
    /// first track from the track list; the race scene stands at its intro.</summary>
    internal static GameHost Race(int seed = 1)
    {
        GameHost host = TestHost.Guest();
        host.Run("press MainMenuCanvas.ShowDebugPanel");
        host.Run("press DebugPanel.CompleteTutoriall");
        host.Run("press DebugPanel.Close");
        host.Run("press MainMenuCanvas.ShowEndlessCanvas");
        host.Run("frames 2");
        host.Run("press TrackSelectionCanvas.StartTrack");
        Random.InitState(seed);
        host.Run("frames 30");
        return host;
    }

    /// <summary>Tap to start, then on until the milestone has put the race in game.</summary>
    internal static void Go(GameHost host)
    {
        host.Run("tap 540 960");
        host.Run("frames 130");
        Assert.Equal(GameMode.eState.ingame, GameMode.Instance.state);
    }

    /// <summary>Runs frames (ten at a time, at most max) until done.</summary>
    static void Until(GameHost host, System.Func<bool> done, int max = 600)
    {
        for (int i = 0; i < max && !done(); i += 10)
            host.Run("frames 10");
        Assert.True(done());
    }

    static void Swipe(GameHost host, float dx)
    {
        host.Run("touch 540 900 Began");
        host.Run("frames 1");
        host.Run($"touch {540 + dx} 900 Moved");
        host.Run("frames 1");
    }

    [Fact]
    public void D1_IntroTapStartCameraAndMilestoneStartTheRace()
    {
        using GameHost host = Race();
        GameMode game = GameMode.Instance;
        Assert.Equal(GameMode.eState.pre_intro, game.state);
        Assert.False(game.car.gameObject.activeSelf);
        Assert.Contains("TAP TO START", host.Screen());

        host.Run("tap 540 960");
        host.Run("frames 1");
        Assert.Equal(GameMode.eState.intro, game.state);
        Assert.True(game.car.gameObject.activeSelf);
        Assert.Equal("StartCamera", CameraManager.Instance.GetActiveCamera().name);

        host.Run("frames 80");
        Assert.Equal("RacingRig", CameraManager.Instance.GetActiveCamera().name);
        Assert.Equal(GameMode.eState.intro, game.state);
        host.Run("frames 50");
        Assert.Equal(GameMode.eState.ingame, game.state);
        Assert.Equal((0, 1), (game.currentMileStone, game.lap));
        // The road ahead was clear for the start: nothing was hit before the player could steer.
        Assert.Equal((0, 1f), (game.raceStats.hits, game.tuning.damageState));
        Assert.Contains("[PAUSE]", host.Screen());
    }

    /// <summary>Swipes until the car is in that lane.</summary>
    static void Steer(GameHost host, int lane)
    {
        CarControl_Player control = GameMode.Instance.carcontrol;
        for (int i = 0; i < 4 && control.currentLane != lane; i++)
        {
            Swipe(host, lane < control.currentLane ? -300 : 300);
            host.Run("frames 12");
        }
    }

    [Fact]
    public void D2_LanesTrafficOvertakesNearMissesCollisionsAndTheHud()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        Tuning tuning = game.tuning;
        RoadSignController signs = game.car.GetComponent<RoadSignController>();

        // Tap control: the left half of the screen moves one lane left; the pit lane is closed, so
        // a second tap shows the barrier.
        host.Run("touch 100 900 Began");
        host.Run("frames 15");
        Assert.Equal(1, game.carcontrol.currentLane);
        Assert.True(tuning.tireState < 1f);
        host.Run("touch 100 900 Began");
        host.Run("frames 1");
        Assert.True(signs.leftBarrier.activeSelf);
        Assert.Equal(1, game.carcontrol.desiredLane);

        // Swipe control, chosen in the pause menu: a swipe to the right moves one lane right.
        host.Run("press HUDCanvas.ShowPause");
        host.Run("press PauseCanvas.ControlMethod");
        host.Run("press PauseCanvas.ShowHUD");
        Swipe(host, 300);
        host.Run("frames 15");
        Assert.Equal(2, game.carcontrol.currentLane);
        Assert.False(signs.rightBarrier.activeSelf);

        // Each traffic car keeps its lane's speed: fastest on the left, slowest on the right.
        foreach (CarPhysics car in game.spawnManager.traffic.Where(c => c.carControl.enabled))
        {
            TrafficCarParams p = car.GetComponent<TrafficCarParams>();
            Assert.Equal(Mathf.Lerp(p.minSpeed, p.maxSpeed, 1f - car.carControl.currentLane / 2f), car.GetBody().velocity.z, 2);
        }

        // A hit (in the slow right lane) costs one hit of the body: the hit car goes up out of the way and
        // falls behind, untouched by the player again.
        Steer(host, 3);
        int wrecksHit = 0;
        CarPhysics.accidentFailed += () => wrecksHit++;
        (int hits, float body) = (game.raceStats.hits, tuning.damageState);
        Until(host, () => game.raceStats.hits > hits);
        Assert.Equal(body - TuningManager.Instance.damageRate * (game.raceStats.hits - hits), tuning.damageState, 3);
        CarPhysics hit = game.spawnManager.traffic.Where(c => c.IsCrashed()).OrderBy(c => Mathf.Abs(c.transform.position.z - game.car.transform.position.z)).First();
        host.Run("frames 30");
        Assert.True(hit.transform.position.z < game.car.transform.position.z - 5f);
        Assert.Equal(0, wrecksHit);

        // On a long drive (the debug panel's god mode keeps the car whole): a car passed closely in the
        // next lane is a near miss, and passed cars pay their loot.
        DebugPanel.god_mode = true;
        CarPhysics missed = null;
        NearMissTrigger.nearmissFeedback += () => missed = game.spawnManager.traffic.Where(c => c.carControl.nearmissed && c.carControl.enabled)
            .OrderBy(c => Mathf.Abs(c.transform.position.z - game.car.transform.position.z)).First();
        Until(host, () => missed != null && game.raceStats.overtakes > 0, 1200);
        Assert.InRange(Mathf.Abs(missed.transform.position.x - game.car.transform.position.x), 2.5f, 4f);
        // The cars of a lane all drive at its speed, so they keep their gaps.
        foreach (var lane in game.spawnManager.traffic.Where(c => c.carControl.enabled).GroupBy(c => c.carControl.currentLane))
        {
            float[] z = lane.Select(c => c.transform.position.z).OrderBy(v => v).ToArray();
            Assert.All(z.Skip(1).Zip(z), g => Assert.True(g.First - g.Second > game.spawnManager.carGap - 1f));
        }
        Assert.Equal(game.LOOT_OVERTAKE * (game.raceStats.overtakes + game.raceStats.nearmiss), game.raceStats.coins);

        HUDCanvas hud = CanvasManager.Instance.HudCanvas;
        Assert.Equal(game.raceStats.YardDistance.ToString("N0"), hud.Distance.text);
        Assert.Equal("$" + game.raceStats.coins, hud.Score.text);
        Assert.Equal("1", hud.Lap.text);
        Assert.Equal((tuning.gasState, tuning.tireState, tuning.damageState), (hud.FuelGauge.value, hud.TiresGauge.value, hud.DamageGauge.value));
        Assert.Contains("$" + game.raceStats.coins, host.Screen());
    }

    /// <summary>From the outro on: waits for "TAP TO END" (under the outro camera), taps, and lets the
    /// counters run up (under the end camera).</summary>
    internal static void EndRace(GameHost host)
    {
        Until(host, () => host.Screen().Contains("TAP TO END"));
        Assert.Equal("OutroCamera", CameraManager.Instance.GetActiveCamera().name);
        host.Run("tap 540 960");
        host.Run("frames 60");
        Assert.Equal("EndCamera", CameraManager.Instance.GetActiveCamera().name);
    }

    [Fact]
    public void D5_GameOverResultsPayoutRestartAndMenu()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        Profile profile = Profile.Instance;
        int cash = profile.CurrentSc;

        // Collect a pickup (god mode keeps the car whole on the way), then run out of gas.
        DebugPanel.god_mode = true;
        var picked = new System.Collections.Generic.List<eRewardType>();
        PickupItem.itemPickedUp += picked.Add;
        Until(host, () => Object.FindObjectOfType<PickupItem>() != null);
        Steer(host, game.carcontrol.GetClosestLane(Object.FindObjectOfType<PickupItem>().transform.position.x));
        Until(host, () => picked.Count > 0);
        PickupItem pickup = game.spawnManager.pickupPrefabs.Single(p => p.myRewardType == Assert.Single(picked));
        DebugPanel.god_mode = false;
        Tuning.fuelBooster = -200f;
        Until(host, () => game.gameOverReasonTemp != GameMode.eGameOverReason.None);
        Assert.Equal(GameMode.eGameOverReason.Gas, game.gameOverReasonTemp);
        Tuning.fuelBooster = 0f;
        // (No more pickups on the car's way out: one picked up in the outro pays too.)
        foreach (PickupItem other in Object.FindObjectsOfType<PickupItem>())
            other.gameObject.SetActive(false);
        (int coins, float yards) = ((int)game.raceStats.coins, game.raceStats.YardDistance);
        EndRace(host);

        // The results: reason, distance, cash (no bonus yet: it grows with completed missions), the
        // pickup; all of it credited and the best distance kept, in the profile and its store.
        string screen = host.Screen();
        Assert.Contains("OUT OF FUEL", screen);
        Assert.Contains(((int)yards).ToString("N0") + " yd", screen);
        Assert.Contains("TOTAL\n    " + coins, screen.Replace("\r", ""));
        Assert.Contains(pickup.rewardAmount.ToString("N0"), screen);
        int paid = cash + coins + (pickup.myRewardType == eRewardType.eRT_SC ? pickup.rewardAmount : 0);
        Assert.Equal(paid, profile.CurrentSc);
        Assert.Equal(yards, profile.survivalBest.YardDistance);
        Assert.Equal(yards, Protection.ProtectedPlayerPrefs.GetFloat("survival best"));
        Assert.Equal(paid, Protection.ProtectedPlayerPrefs.GetInt("totalcoins"));

        // Doubling the cash is offered after a mission race only.
        Assert.DoesNotContain("[DOUBLE CASH (VIDEO)]", screen);

        // Restart costs one energy and loads the track again.
        int energy = Profile.Energy.Charge;
        host.Run("press ResultsCanvas.Restart");
        host.Run("frames 20");
        Assert.Equal(energy - 1, Profile.Energy.Charge);
        Assert.NotSame(game, GameMode.Instance);
        Assert.Contains("TAP TO START", host.Screen());

        // Worn tyres end this one; from its results, back to the menu.
        Go(host);
        Tuning.tireBooster = -1000f;
        host.Run("touch 100 900 Began");
        Until(host, () => GameMode.Instance.gameOverReasonTemp != GameMode.eGameOverReason.None);
        Assert.Equal(GameMode.eGameOverReason.Tire, GameMode.Instance.gameOverReasonTemp);
        EndRace(host);
        Assert.Contains("TIRES WORN OUT", host.Screen());
        host.Run("press ResultsCanvas.BackToMenu");
        host.Run("frames 60");
        Assert.Null(GameMode.Instance);
        Assert.Equal("Main Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(CanvasManager.Instance.headerCanvas);
    }

    [Fact]
    public void D6_PauseStopsTimeSettingsApplyAndQuitGoesBackToARunningMenu()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;

        host.Run("press HUDCanvas.ShowPause");
        (float z, float time, float gas) = (game.car.transform.position.z, Time.time, game.tuning.gasState);
        host.Run("frames 30");
        Assert.Equal(GameMode.eState.pause, game.state);
        Assert.Equal((z, time, gas), (game.car.transform.position.z, Time.time, game.tuning.gasState));
        string screen = host.Screen();
        Assert.Contains("PAUSED", screen);
        Assert.DoesNotContain("HUDCanvas", screen);
        host.Run("click DEBUG");
        host.Run("frames 1");
        Assert.Contains("[COMPLETE ALL TUTORIALS]", host.Screen());
        host.Run("click CLOSE");
        host.Run("frames 1");

        // Music off and the next detail level; both are kept when the pause closes.
        int quality = PlayerPrefs.GetInt("GraphicsQuality");
        host.Run("press PauseCanvas.ChangeMusicState");
        host.Run("press PauseCanvas.NextQualityLevel");
        host.Run("press PauseCanvas.ShowHUD");
        Assert.Equal(0f, Protection.ProtectedPlayerPrefs.GetFloat("Music volume", 1f));
        Assert.Equal(quality + 1, PlayerPrefs.GetInt("GraphicsQuality"));
        host.Run("frames 10");
        Assert.Equal(GameMode.eState.ingame, game.state);
        Assert.True(game.car.transform.position.z != z);
        Assert.Contains("[PAUSE]", host.Screen());

        // Quit from the pause menu, confirmed in the popup: the menu runs again.
        host.Run("press HUDCanvas.ShowPause");
        host.Run("press PauseCanvas.BackToMenu");
        host.Run("press PopupCanvas.PositiveEvent");
        host.Run("frames 60");
        Assert.Null(GameMode.Instance);
        Assert.Equal("Main Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(CanvasManager.Instance.headerCanvas);
        time = Time.time;
        host.Run("frames 10");
        Assert.True(Time.time > time);
    }

    [Fact]
    public void D9_RacingCameraCyclesFromTheHudAndFromPause()
    {
        using GameHost host = Race();
        Go(host);
        Assert.Equal("Camera Chase", CameraManager.Instance.ActiveCameraName());

        host.Run("press HUDCanvas.ChangeCamera");
        Assert.Contains("[Camera High]", host.Screen());
        host.Run("press HUDCanvas.ChangeCamera");
        host.Run("frames 5");
        CarCamera bumper = Object.FindObjectOfType<CarCamera>();
        Assert.Equal("Camera Bumper", bumper.name);
        Assert.InRange(bumper.transform.position.z - GameMode.Instance.car.transform.position.z, -10f, 1f);
        host.Run("press HUDCanvas.ChangeCamera");
        Assert.Equal("Camera Chase", CameraManager.Instance.ActiveCameraName());

        host.Run("press HUDCanvas.ShowPause");
        host.Run("press PauseCanvas.PreviusCamera");
        Assert.Contains("[Camera Bumper]", host.Screen());
        host.Run("press PauseCanvas.ShowHUD");
        Assert.Equal(2, Protection.ProtectedPlayerPrefs.GetInt("racingCamera"));
    }

    [Fact]
    public void FuelDrainsInGameAtItsRateAndTyresOnlyWhileChangingLanes()
    {
        using GameHost host = Race();
        Tuning tuning = GameMode.Instance.tuning;
        host.Run("tap 540 960");
        host.Run("frames 60");
        Assert.Equal(GameMode.eState.intro, GameMode.Instance.state);
        Assert.Equal((1f, 1f), (tuning.gasState, tuning.tireState));

        host.Run("frames 70");
        float gas = tuning.gasState, perSecond = tuning.gasConsuption * Tuning.consuption_rate;
        host.Run("frames 30");
        // One second; drafting behind a car saves up to maxEffect of it.
        Assert.InRange(gas - tuning.gasState, perSecond * (1f - GameMode.Instance.slipstreamManager.maxEffect) - 1e-4f, perSecond + 1e-4f);
        Assert.Equal(1f, tuning.tireState);

        host.Run("touch 100 900 Began");
        host.Run("frames 20");
        Assert.InRange(1f - tuning.tireState, 0.001f, TuningManager.Instance.tireAbrasion);
        float tyres = tuning.tireState;
        host.Run("frames 30");
        Assert.Equal(tyres, tuning.tireState);
    }

    [Fact]
    public void EachPassedCarPaysOnceUnlessHitAndLapsRaiseThePay()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        DebugPanel.god_mode = true;
        var ahead = new System.Collections.Generic.HashSet<CarPhysics>();
        int expected = game.raceStats.overtakes;
        while (game.lap < 2)
        {
            foreach (CarPhysics car in game.spawnManager.traffic)
            {
                bool isAhead = car.transform.position.z > game.car.transform.position.z;
                if (isAhead) ahead.Add(car);
                else if (ahead.Remove(car) && car.carControl.enabled && !car.carControl.nearmissed) expected++;
            }
            host.Run("frames 1");
        }
        Assert.Equal(expected, game.raceStats.overtakes);
        Assert.True(game.raceStats.hits > 0);
        // A near miss (brushing past while changing lanes) pays the same, instead.
        Assert.Equal(game.LOOT_OVERTAKE * (expected + game.raceStats.nearmiss), game.raceStats.coins);

        // The next milestone began lap 2: overtakes pay double.
        Assert.Equal((1, 2f), (game.currentMileStone, game.currentMultiplier));
        float coins = game.raceStats.coins;
        (int overtakes, int nearmiss) = (game.raceStats.overtakes, game.raceStats.nearmiss);
        Until(host, () => game.raceStats.overtakes > overtakes);
        Assert.Equal(coins + 2 * game.LOOT_OVERTAKE * (game.raceStats.overtakes - overtakes + game.raceStats.nearmiss - nearmiss), game.raceStats.coins);
        Assert.Contains("2x", host.Screen());
    }

    [Fact]
    public void TrafficNeverClosesAllLanesTogether()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        SpawnManager spawn = game.spawnManager;
        DebugPanel.god_mode = true;
        int Lane(CarPhysics car) => car.carControl.GetClosestLane(car.transform.position.x);
        // When the player, at its base speed, comes level with a car (which runs at its lane's speed).
        float Meets(CarPhysics car)
        {
            TrafficCarParams p = car.GetComponent<TrafficCarParams>();
            return (car.transform.position.z - game.car.transform.position.z) / (TuningManager.Instance.baseSpeed - Mathf.Lerp(p.minSpeed, p.maxSpeed, 1f - Lane(car) / 2f));
        }
        // No car is put on the road where the player meets it and a car of each other lane all
        // within passTime (less a hundredth, for rounding) of one another.
        bool Close(CarPhysics a, CarPhysics b) => Mathf.Abs(Meets(a) - Meets(b)) < spawn.passTime - 0.01f;
        var seen = new System.Collections.Generic.HashSet<CarPhysics>(spawn.traffic);
        for (int f = 0; f < 600; f++)
        {
            host.Run("frames 1");
            foreach (CarPhysics car in spawn.traffic.Where(seen.Add).ToList())
            {
                var near = spawn.traffic.Where(c => Lane(c) != Lane(car) && Close(c, car)).ToList();
                Assert.False(near.Any(a => near.Any(b => Lane(b) != Lane(a) && Close(a, b))), "frame " + f);
            }
        }
        DebugPanel.god_mode = false;
    }

    [Fact]
    public void TrackPiecesReadTheirSourceOnce()
    {
        using GameHost host = TestHost.Start();
        host.Run("frames 5");
        // A shifted closed track whose last child repeats the first gets no extra closing point.
        var track = new GameObject("Track");
        track.SetActive(false);
        foreach (Vector3 p in new[] { Vector3.zero, new Vector3(100, 0, 0), new Vector3(100, 0, 100), new Vector3(0, 0, 100), Vector3.zero })
        {
            Transform point = new GameObject("Point").transform;
            point.SetParent(track.transform, false);
            point.position = p;
        }
        SplineCreator creator = track.AddComponent<SplineCreator>();
        (creator.shift, creator.finishLinePosition) = (5f, track.transform);
        track.SetActive(true);
        Assert.Equal(4, creator.spline.ControlPointCount);

        // The texture scaler shifts a vertex of two triangles once, and from the unshifted source
        // mesh again when enabled again.
        var mesh = new Mesh { uv = new[] { new Vector2(1.5f, 0.5f), Vector2.zero, Vector2.zero, Vector2.zero }, subMeshTriangles = new[] { new int[0], new int[0], new[] { 0, 1, 2, 0, 2, 3 } } };
        var road = new GameObject("Road");
        road.SetActive(false);
        road.AddComponent<MeshFilter>().sharedMesh = mesh;
        road.AddComponent<MeshRenderer>();
        road.AddComponent<TextureScaler>();
        road.SetActive(true);
        road.SetActive(false);
        road.SetActive(true);
        Assert.Equal((2.5f, 1.5f), (road.GetComponent<MeshFilter>().sharedMesh.uv[0].x, mesh.uv[0].x));
    }

    [Fact]
    public void FourHitsWreckTheEngineAndTheFirstReasonStands()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        int hits = game.raceStats.hits;
        Until(host, () => game.gameOverReasonTemp != GameMode.eGameOverReason.None, 1200);
        Assert.Equal((GameMode.eGameOverReason.Piston, 4, 0f), (game.gameOverReasonTemp, game.raceStats.hits - hits, game.tuning.damageState));
        Assert.Equal(GameMode.eState.outro, game.state);
        float yards = game.raceStats.YardDistance;

        // Its sparks, while it scrapes along, stay at the car as shown on the track.
        var sparks = typeof(CarPhysics).GetField("sparkFire", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        (int seen, float far) = (0, 0f);
        for (int f = 0; f < 60; f++, host.Run("frames 1"))
            if (sparks.GetValue(game.car) is ParticleSystem spark)
                (seen, far) = (seen + 1, Mathf.Max(far, Vector3.Distance(spark.transform.position, game.splinecar.getObject().transform.position)));
        Assert.True(seen > 10);
        Assert.InRange(far, 0f, 5f);

        // The wreck slides on and stops, as a body with friction on the road would.
        Until(host, () => game.car.GetBody().velocity.magnitude < 0.01f, 1500);

        // Out of gas as well now: nothing changes, and the distance stays where the race ended.
        Tuning.fuelBooster = -200f;
        host.Run("frames 30");
        Assert.Equal((GameMode.eGameOverReason.Piston, yards), (game.gameOverReasonTemp, game.raceStats.YardDistance));
        EndRace(host);
        Assert.Equal(GameMode.eGameOverReason.Piston, game.gameOverReason);
        Assert.Contains("CRASHED", host.Screen());
    }

    [Fact]
    public void AWreckWithoutADamageEffectAndACrashEffectWithoutASoundRaiseNoError()
    {
        using GameHost host = Race();
        Go(host);
        GameMode game = GameMode.Instance;
        // A car whose prefab has no damage effect.
        Object.Destroy(game.splinecar.DamagePS.gameObject);
        typeof(SplineCar).GetField("damagePS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(game.splinecar, null);
        ParticleSystem effect = null;
        string log = TestHost.Log(() =>
        {
            Until(host, () => game.gameOverReasonTemp != GameMode.eGameOverReason.None, 1200);
            GameObject silent = new GameObject("SilentFX");
            effect = silent.AddComponent<ParticleSystem>();
            silent.AddComponent<ParticleDisabler>().PlayFX();
        });
        Assert.Equal((GameMode.eGameOverReason.Piston, GameMode.eState.outro), (game.gameOverReasonTemp, game.state));
        Assert.True(effect.isPlaying);
        Assert.DoesNotContain("Exception", log);
    }
}
