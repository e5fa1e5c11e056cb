/*
 * Checks the menu side of the game: the 3D menu car, camera and wheels, each main-menu section and
 * the quit prompt. It also covers the header's counting currencies, the driver picker for new and
 * returning players, and the vending trailer with its gyro camera. Tests act through click, press,
 * tap, key and frames commands and read the screen as text, where buttons show as bracketed
 * labels. Singletons such as Profile, Menu3d and CanvasManager, and values in
 * ProtectedPlayerPrefs, are checked directly.
 */
using System;
using System.Reflection;
using Protection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[Collection("engine")]
public class MenuTests
{
    [Fact]
    public void MenuSceneDrivesTheCarAndTheCamera()
    {
        using GameHost host = TestHost.Guest();
        // The rear-right wheel is kept so its spin can be measured after the frames run.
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
        // Acos of the dot product of the wheel's up vector before and after one frame gives the
        // unsigned angle, turned into degrees and matched to one decimal place; the direction of
        // spin is not checked.
        Assert.Equal(12.0, Math.Acos(Vector3.Dot(before, wheel.localRotation * Vector3.up)) * 180 / Math.PI, 1);
    }

    [Fact]
    public void MainMenuOpensEachSectionEscapeComesBackBadgesFollowTheProfileAndEscapeAsksBeforeQuitting()
    {
        using GameHost host = TestHost.Guest();
        foreach (string section in new[] { "MISSIONS", "ENDLESS RACE", "SPONSORED EVENT", "DAILY ACTIVITIES", "ALBUM", "SHOP", "VENDING TRAILER", "ACHIEVEMENTS", "CARD GAME", "OPTIONS" })
        {
            // After opening, the main menu canvas must be gone; after Escape, the section's
            // bracketed label must be back, so Escape returned to the main menu.
            host.Run("click " + section);
            host.Run("frames 3");
            host.Help();
            Assert.DoesNotContain("MainMenuCanvas", host.Screen());
            host.Run("key Escape");
            host.Run("frames 3");
            host.Help();
            Assert.Contains("[" + section + "]", host.Screen());
        }

        // A badge shows in the screen text as "(!)" on the line after a label, indented four
        // spaces; daily activities and missions get it only after the debug panel completes the
        // activities and adds a small crate.
        Assert.DoesNotContain("[DAILY ACTIVITIES]\n    (!)", host.Screen());
        host.Run("click DEBUG");
        host.Run("click COMPLETE ACTIVITIES");
        host.Run("click ADD SMALL CRATE");
        host.Run("click CLOSE");
        host.Run("frames 1");
        Assert.Contains("[DAILY ACTIVITIES]\n    (!)", host.Screen());
        Assert.Contains("[MISSIONS]\n    (!)", host.Screen());

        host.Run("key Escape");
        host.Run("frames 1");
        // Escape on the main menu opens the quit prompt; CANCEL closes it, and a second Escape
        // followed by YES sets EngineHost.HasQuit.
        Assert.Contains("Do you want to quit the game?", host.Screen());
        host.Run("click CANCEL");
        host.Run("frames 1");
        Assert.DoesNotContain("quit the game", host.Screen());
        host.Run("key Escape");
        host.Run("frames 1");
        host.Run("click YES");
        Assert.True(EngineHost.HasQuit);
    }

    [Fact]
    public void HeaderCountsTheCurrenciesUpAndLeadsToTheShopAndTheAlbum()
    {
        using GameHost host = TestHost.Guest();
        Profile.Instance.AddGold(1000, false);
        host.Run("frames 15");
        // The header counts up to the new total over frames: after 15 frames it has not reached
        // 1,060, after 35 it has; 1,060 is the 1000 added on top of the guest's 60 gold.
        Assert.DoesNotContain("1,060", host.Screen());
        host.Run("frames 20");
        Assert.Contains("1,060", host.Screen());
        // The shop opened over the driver menu hides the 3D menu; back from the driver menu, the counters run again.
        host.Run("click DRIVERS");
        host.Run("frames 5");
        host.Tap("HeaderCanvas.ShowShop");
        Assert.False(CanvasManager.Instance.Menu3dState());
        host.Tap("ShopCanvas.BackToMenu");
        host.Run("click ENDLESS RACE");
        host.Run("frames 2");
        host.Help();
        host.Run("click DRIVERS");
        host.Run("frames 5");
        host.Run("click BACK");
        // Leaving the driver menu opened from the endless race screen puts the header in energy
        // mode, whose "5/5" counter opens the shop, while PERFORMANCE opens the album.
        Assert.Equal(CurrencyMode.energy, CanvasManager.Instance.headerCanvas.currencyMode);
        host.Run("click 5/5");
        host.Run("frames 2");
        Assert.NotNull(Object.FindObjectOfType<ShopCanvas>());
        host.Run("click PERFORMANCE");
        host.Run("frames 2");
        Assert.NotNull(Object.FindObjectOfType<AlbumCanvas>());
    }

    [Fact]
    public void ANewPlayerIsWelcomedToTheDriverPickerWhoseFirstPickIsFreeAndStartsTheFirstMission()
    {
        using GameHost host = TestHost.Start();
        host.Run("frames 5");
        host.Run("press SetupManager.OnGuestButton");
        host.Run("frames 60");
        // The welcome keeps the player in the picker: no way back, to the shop or the menu, nor the picker's help.
        string screen = host.Screen();
        Assert.Contains("SELECT TO CONTINUE", screen);
        Assert.Contains("CHOOSE YOUR DRIVER", screen);
        foreach (string away in new[] { "[BACK]", "[SHOP]", "[DRIVERS]", "[PERFORMANCE]", "[?]", "MainMenuCanvas" })
            Assert.DoesNotContain(away, screen);
        // The card clicked as 2 shows Cole with a Toyota menu car.
        host.Run("click AvatarCard(Clone) 2");
        host.Run("frames 5");
        Assert.Contains("[SELECT]", host.Screen());
        Assert.Equal("Cole", CanvasManager.Instance.headerCanvas.fname.text);
        Assert.StartsWith("Racecar_Toyota_menu", Menu3d.Instance.playerCarPrefabTR.name);
        host.Run("click SELECT");
        host.Run("frames 5");
        // SELECT leaves 3000 cash, stores driver 3 and switches the game straight into mission
        // mode with a GameMode instance.
        Assert.Equal(3000, Profile.Instance.CurrentSc);
        Assert.Equal(3, ProtectedPlayerPrefs.GetInt("selectedDriver", -1));
        Assert.Equal(eGameMode.eGM_Mission, GameMode.gameMode);
        Assert.NotNull(GameMode.Instance);
    }

    [Fact]
    public void ADriverChangeCosts2000AfterTheFirstAndIsRefusedWithoutTheCash()
    {
        using GameHost host = TestHost.Guest();
        host.Run("click DRIVERS");
        host.Run("frames 5");
        host.Run("click AvatarCard(Clone) 1");
        host.Run("click SELECT");
        // Card 1 stores driver 2 and leaves 1500 cash; the tuple checks both values in one assert.
        Assert.Equal((1500, 2), (Profile.Instance.CurrentSc, ProtectedPlayerPrefs.GetInt("selectedDriver", -1)));
        host.Run("click AvatarCard(Clone) 3");
        host.Run("click SELECT");
        host.Run("frames 5");
        // The next change is refused with a popup offering the shop, and the cash stays at 1500;
        // dismissing it and going back keeps driver 2, Ben.
        Assert.Contains("[GO TO SHOP]", host.Screen());
        Assert.Equal(1500, Profile.Instance.CurrentSc);
        host.Tap("PopupCanvas.NegativeEvent");
        host.Run("click BACK");
        Assert.Equal(2, Profile.Instance.selectedDriver);
        Assert.Equal("Ben", CanvasManager.Instance.headerCanvas.fname.text);
    }

    [Fact]
    public void VendingTrailerPaysWhatItFilledOverServerTimeAndUpgradesUntilTheCashRunsOut()
    {
        string data = TestHost.NewFolder();
        // A first guest run creates the profile in the folder; the second host restarts on it with
        // the server clock three hours ahead, so the trailer has had three hours of server time.
        TestHost.Guest(data).Dispose();
        using GameHost host = TestHost.Start(data, clockAhead: 3);
        host.Run("frames 60");
        host.Run("press MainMenuCanvas.ShowTrailer");
        host.Run("frames 5");
        host.Help();
        host.Run("press VendingTrailer.Claim");
        // Claiming pays 4000; the upgrade then takes 2000, raises the level to 2, shows a rate of
        // "900/ 2h" and turns on the sign prop.
        Assert.Equal(4000, Profile.Instance.CurrentSc);
        host.Run("press VendingTrailer.Upgrade");
        host.Run("frames 60");
        Assert.Equal((2000, 2), (Profile.Instance.CurrentSc, ProtectedPlayerPrefs.GetInt("VendingTrailerLevel", 1)));
        Assert.Contains("900/ 2h", host.Screen());
        Assert.True(Vendor3d.Instance.transform.Find("Props/Sign").gameObject.activeSelf);
        // A second upgrade with 2000 left is refused with the shop popup and changes neither cash
        // nor level.
        host.Run("press VendingTrailer.Upgrade");
        Assert.Contains("[GO TO SHOP]", host.Screen());
        Assert.Equal((2000, 2), (Profile.Instance.CurrentSc, Profile.Instance.trailerLevel));
        // A tilt about x alone turns the camera, held within look limits around 0 (358 to 8 degrees).
        typeof(Vendor3d).GetField("minVector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Vendor3d.Instance, new Vector2(358f, 0f));
        typeof(Vendor3d).GetField("maxVector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Vendor3d.Instance, new Vector2(8f, 0f));
        Vendor3d.Instance.useGyro = true;
        Input.gyro.rotationRateUnbiased = new Vector3(1f, 0f, 0f);
        host.Run("frames 3");
        // A positive x rate takes the pitch below 0, which localEulerAngles reports between 359
        // and 359.95 after three frames; thirty more frames hold it at the 358 limit.
        Assert.InRange(Vendor3d.Instance.cam.transform.localEulerAngles.x, 359f, 359.95f);
        host.Run("frames 30");
        Assert.Equal(358f, Vendor3d.Instance.cam.transform.localEulerAngles.x, 0.05f);
        // Input.gyro is shared, so the rate is zeroed for later tests.
        Input.gyro.rotationRateUnbiased = Vector3.zero;
    }

}
