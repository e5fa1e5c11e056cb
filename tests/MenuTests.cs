using System;
using Protection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[Collection("engine")]
public class MenuTests
{
    [Fact]
    public void MenuSceneDrivesTheCarAndTheCamera()
    {
        using GameHost host = TestHost.Guest();
        Transform car = Menu3d.Instance.playerCarPrefabTR, wheel = car.Find("Wheel_RR");
        Vector3 carStart = car.position, camStart = Camera.main.transform.position;
        string log = TestHost.Log(() => host.Run("frames 300"));
        Assert.DoesNotContain("Exception", log);
        Assert.StartsWith("Racecar_Chevrolet_menu", car.name);
        Assert.NotEqual(carStart, car.position);
        Assert.NotEqual(camStart, Camera.main.transform.position);
        // The wheels spin at scrollSpeed (360 degrees a second): 12 degrees in a frame of 1/30 s.
        Vector3 before = wheel.localRotation * Vector3.up;
        host.Run("frames 1");
        Assert.Equal(12.0, Math.Acos(Vector3.Dot(before, wheel.localRotation * Vector3.up)) * 180 / Math.PI, 1);
    }

    /// <summary>A tap on a driver card: the handler bound in the card (SelectDriver) and the picker's listener.</summary>
    static void TapCard(int index)
    {
        AvatarCard card = Object.FindObjectsOfType<AvatarCard>()[index];
        card.SelectDriver(true);
        card.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void DriverPickerPreviewsADriverAndTheFirstConfirmIsFreeAndStartsTheFirstMission()
    {
        using GameHost host = TestHost.Guest();
        host.Run("press HeaderCanvas.AvatarClick");
        host.Run("frames 5");
        TapCard(2);
        host.Run("frames 5");
        Assert.Contains("[SELECT]", host.Screen());
        Assert.Contains("Cole", host.Screen());
        Assert.StartsWith("Racecar_Toyota_menu", Menu3d.Instance.playerCarPrefabTR.name);
        host.Run("press DriverPickerBuilder.SelectDriver");
        host.Run("frames 5");
        Assert.Equal(3000, Profile.Instance.CurrentSc);
        Assert.Equal(3, ProtectedPlayerPrefs.GetInt("selectedDriver", -1));
        Assert.Equal(eGameMode.eGM_Mission, GameMode.gameMode);
        Assert.NotNull(GameMode.Instance);
    }

    [Fact]
    public void ADriverChangeCosts2000AfterTheFirstAndIsRefusedWithoutTheCash()
    {
        using GameHost host = TestHost.Guest();
        Profile.Instance.tutorials[5] = true;
        host.Run("press HeaderCanvas.AvatarClick");
        host.Run("frames 5");
        TapCard(1);
        host.Run("press DriverPickerBuilder.SelectDriver");
        Assert.Equal((1000, 2), (Profile.Instance.CurrentSc, ProtectedPlayerPrefs.GetInt("selectedDriver", -1)));
        TapCard(3);
        host.Run("press DriverPickerBuilder.SelectDriver");
        host.Run("frames 5");
        Assert.Contains("[GO TO SHOP]", host.Screen());
        Assert.Equal(1000, Profile.Instance.CurrentSc);
        host.Run("press HeaderCanvas.AvatarClick");
        Assert.Equal(2, Profile.Instance.selectedDriver);
        Assert.Contains("Ben", host.Screen());
    }

    [Fact]
    public void VendingTrailerPaysWhatItFilledOverServerTimeAndUpgradesUntilTheCashRunsOut()
    {
        string data = TestHost.NewFolder();
        TestHost.Guest(data).Dispose();
        using GameHost host = TestHost.Start(data, clockAhead: 3);
        host.Run("frames 60");
        host.Run("press MainMenuCanvas.ShowTrailer");
        host.Run("frames 5");
        MissionTests.Help(host);
        host.Run("press VendingTrailer.Claim");
        Assert.Equal(3500, Profile.Instance.CurrentSc);
        host.Run("press VendingTrailer.Upgrade");
        host.Run("frames 60");
        Assert.Equal((1500, 2), (Profile.Instance.CurrentSc, ProtectedPlayerPrefs.GetInt("VendingTrailerLevel", 1)));
        Assert.Contains("900/ 2h", host.Screen());
        Assert.True(Vendor3d.Instance.transform.Find("Props/Sign").gameObject.activeSelf);
        host.Run("press VendingTrailer.Upgrade");
        Assert.Contains("[GO TO SHOP]", host.Screen());
        Assert.Equal((1500, 2), (Profile.Instance.CurrentSc, Profile.Instance.trailerLevel));
    }

}
