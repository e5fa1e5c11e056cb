using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class RaceTests
{
    /// <summary>A guest past the tutorials who starts an endless race on the first track, as the
    /// track list's start button does; the race scene stands at its intro.</summary>
    static GameHost Race(int seed = 1)
    {
        GameHost host = TestHost.Guest();
        Profile.Instance.CompleteTutorial();
        Random.InitState(seed);
        RaceTrack track = TuningManager.currentTrack = TuningManager.Tracks[0];
        GameMode.gameMode = eGameMode.eGM_Infinite;
        CanvasManager.Instance.Destroyer();
        CanvasManager.Instance.DestroyHeaderCanvas();
        CanvasManager.Instance.DestroyMenu3d();
        Profile.Energy.Decrease(1);
        CanvasManager.Instance.CreateLoadingCanvas(track);
        host.Run("frames 10");
        return host;
    }

    /// <summary>Tap to start, then on until the milestone has put the race in game.</summary>
    static void Go(GameHost host)
    {
        host.Run("click");
        host.Run("frames 130");
        Assert.Equal(GameMode.eState.ingame, GameMode.Instance.state);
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

        host.Run("click");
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
        Assert.Contains("[PAUSE]", host.Screen());
    }
}
