/*
 * Runs a guest game through its host's text commands (press a handler, click a label, send a key,
 * run frames) and checks the text that Screen and Help return after each step. Each test starts
 * its own host in a using block, so the host is disposed when the test ends. The xUnit collection
 * named engine keeps these tests from running in parallel with the others in that collection,
 * because they all read static singletons such as CanvasManager.Instance and
 * MainMenuCanvas.menuMode.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Protection;
using Xunit;

/// <summary>The buttons of issue 17 item 4, tapped as shown: each screen's help and options buttons, the
/// debug panel's other cheats and the DEBUG buttons on the race HUD and the album's large card.</summary>
[Collection("engine")]
public class BindingTests
{
    [Fact]
    public void EachScreensHelpStepsThroughItsItemsAndATapOutsideTheDriverMenuClosesIt()
    {
        using GameHost host = TestHost.Guest();
        // Each tuple gives the main menu handler that opens a screen, that screen's help button
        // handler, the header its help text must show on a line of its own, and a phrase from the
        // help's first item.
        foreach (var (open, help, header, first) in new[] {
            ("MainMenuCanvas.ShowAchievements", "AchievementCanvas.ShowTutorial", "Achievements", "Each goal fills its bar"),
            ("MainMenuCanvas.ShowAlbum", "Album.ShowTutorial", "Album", "Your skill card, then"),
            ("MainMenuCanvas.ShowEventCanvas", "EventCanvas.ShowTutorial", "Event game mode", "Your best distance in the event"),
            ("MainMenuCanvas.MissionsMode", "MissionCanvas.ShowTutorial", "Career mode", "Finish these missions"),
            ("MainMenuCanvas.ShowEndlessCanvas", "TrackSelectionCanvas.ShowTutorial", "Challenge Mode", "Tap a track to pick it"),
            ("MainMenuCanvas.ShowTrailer", "VendingTrailer.ShowTutorial", "Trailer", "The trailer fills with cash"),
            ("HeaderCanvas.AvatarClick", "HeaderCanvas.ShowTutorial", "Avatar selector", "Tap a driver to see them") })
        {
            host.Run("press " + open);
            host.Run("frames 5");
            host.Help();
            host.Tap(help);
            string seen = host.Help();
            // The header is checked with its newline, so it must end a line rather than merely
            // appear inside longer text.
            Assert.Contains(header + "\n", seen);
            Assert.Contains(first, seen);
            Assert.False(CanvasManager.Instance.guiTutorialCanvas.gameObject.activeSelf);
            // Escape with three frames returns to the main menu, so the next tuple's press finds
            // it open.
            host.Run("key Escape");
            host.Run("frames 3");
            host.Help();
        }

        // A tap on the menu behind the driver menu (the header's full-screen background) closes it.
        host.Run("click DRIVERS");
        Assert.Contains("CHOOSE YOUR DRIVER", host.Screen());
        host.Run("click Background");
        host.Run("frames 1");
        // As its BACK does: the main menu shows again with its buttons, and its help is the main menu's.
        string menu = host.Screen();
        Assert.DoesNotContain("CHOOSE YOUR DRIVER", menu);
        Assert.Contains("[MISSIONS]", menu);
        // menuMode is static, so this checks the state the canvas left behind, not just the screen
        // text.
        Assert.Equal(mainMenuState.main, MainMenuCanvas.menuMode);
        host.Run("click ?");
        Assert.Contains("Main Menu\n", host.Help());
        // The back key no longer toggles it.
        host.Run("key Escape");
        host.Run("frames 1");
        Assert.DoesNotContain("CHOOSE YOUR DRIVER", host.Screen());
    }

    [Fact]
    public void OptionsFromTheAlbumTheEventAndTheShopComeBackToThatScreen()
    {
        using GameHost host = TestHost.Guest();
        // Each pair is the main menu handler that opens a screen and the canvas name that screen
        // is listed under.
        foreach (var (open, screen) in new[] { ("ShowAlbum", "AlbumCanvas"), ("ShowEventCanvas", "EventCanvas"), ("ShowShopButton", "ShopCanvas") })
        {
            host.Run("press MainMenuCanvas." + open);
            host.Run("frames 5");
            host.Help();
            host.Tap(screen + ".ShowOptions");
            Assert.Contains("== OptionsCanvas", host.Screen());
            host.Tap("OptionsCanvas.BackToMenu");
            host.Run("frames 2");
            // The screen comes back as an instantiated prefab, so its heading carries the (Clone)
            // suffix, and the pattern escapes the parentheses.
            Assert.Matches("== " + screen + @"\(Clone\)", host.Screen());
            Assert.DoesNotContain("== OptionsCanvas", host.Screen());
            host.Run("key Escape");
            host.Run("frames 3");
        }
    }

    [Fact]
    public void DebugCheatsOpenACrateUnlockACardAndCompleteTheAchievements()
    {
        using GameHost host = TestHost.Guest();
        // Sums the stored pieces of every driver and paint job card, so a crate that adds to any
        // card raises the total.
        int Pieces() => TuningManager.Pilots.Concat(TuningManager.PaintJobs).Sum(c => ProtectedPlayerPrefs.GetInt(c.KeyID, 0));
        int pieces = Pieces();
        host.Run("click DEBUG");
        host.Run("click OPEN A LARGE CRATE");
        host.Run("frames 10");
        Assert.Contains("== VerticalBoxOpenCanvas", host.Screen());
        host.Run("click CLAIM");
        host.Run("frames 2");
        // Only an increase is checked, because the test does not fix which card gains pieces.
        Assert.True(Pieces() > pieces);

        host.Run("click COMPLETE ALL ACHIEVEMENTS");
        host.Run("click CLOSE");
        host.Run("frames 1");
        host.Tap("MainMenuCanvas.ShowAchievements");
        host.Help();
        // Every achievement should offer COLLECT once, so the number of [COLLECT] marks must equal
        // the number of achievements.
        Assert.Equal(SocialManager.Instance.achievements.Length, Regex.Matches(host.Screen(), @"\[COLLECT\]").Count);
        host.Run("key Escape");
        host.Run("frames 3");

        // The album's large card unlocks the card it shows, and the album shows it unlocked.
        BaseTuning card = TuningManager.Pilots.First(p => p.NameID == "Kyle Shaw");
        // The card starts with no pieces, so the later equality shows that the unlock gave the
        // full count in one step.
        Assert.Equal(0, ProtectedPlayerPrefs.GetInt(card.KeyID, 0));
        host.Tap("MainMenuCanvas.ShowAlbum");
        host.Help();
        host.Run("click Kyle Shaw");
        host.Run("click DEBUG: UNLOCK");
        host.Run("frames 10");
        host.Run("click CLAIM");
        host.Run("frames 2");
        Assert.Equal(card.Pieces, ProtectedPlayerPrefs.GetInt(card.KeyID, 0));
        // The album shows ownership as pieces over total, here the full count on both sides.
        Assert.Contains(card.Pieces + "/" + card.Pieces, host.Screen());
    }

    [Fact]
    public void RaceCheatsCompleteTheMissionsAndRestoreTheCar()
    {
        using GameHost host = RaceTests.Race();
        RaceTests.Go(host);
        host.Run("click DEBUG: COMPLETE MISSIONS");
        Assert.True(Objectives.Instance.easy.completed && Objectives.Instance.medium.completed && Objectives.Instance.hard.completed);

        // The body is repaired only while racing: the panel opened from the pause stays open on resume.
        Tuning tuning = GameMode.Instance.tuning;
        tuning.ApplyDamage(0.4f / TuningManager.Instance.damageRate);
        host.Run("press HUDCanvas.ShowPause");
        host.Run("click DEBUG");
        host.Run("press PauseCanvas.ShowHUD");
        // Ten frames of racing after the resume leave the damage in place, which shows nothing
        // repaired the car before the cheat.
        host.Run("frames 10");
        Assert.True(tuning.damageState < 1);
        host.Run("click CAR: FULL HEALTH");
        // Exactly 1 is expected, so the cheat sets full health rather than adding to the current
        // value.
        Assert.Equal(1f, tuning.damageState);
        Assert.Contains("Cars is at full health.", host.Screen());
    }
}
