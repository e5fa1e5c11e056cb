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
}
