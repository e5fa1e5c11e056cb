/*
 * Tests crates, the album, achievements, the card game and loot tables by driving a guest game
 * through host commands. Open is the shared step: it presses a handler, runs some frames and
 * returns the screen text. Several tests set state directly before pressing, such as mission
 * progress, prefs, fragments or a seeded random, and then read the results back from Profile,
 * TuningManager and ProtectedPlayerPrefs. One test starts a second host on the same data folder
 * with the clock moved ahead, to check that crate timers run out between sessions.
 */
using System.Linq;
using Protection;
using Xunit;

[Collection("engine")]
public class CrateTests
{
    /// <summary>
    /// Two frames by default; the reveal and claim steps pass ten so their screens have time to
    /// appear.
    /// </summary>
    static string Open(GameHost host, string press, int frames = 2)
    {
        host.Run("press " + press);
        host.Run("frames " + frames);
        return host.Screen();
    }

    [Fact]
    public void CrateClaimedForAMissionOpensByVideoAndShowsItsCard()
    {
        using GameHost host = TestHost.Guest();
        Objectives.Instance.CreatTutorialMissions();
        // Setting progress to target marks the easy mission as done, so its crate can be claimed.
        Objectives.Instance.easy.progress = Objectives.Instance.easy.target;
        Open(host, "MainMenuCanvas.MissionsMode");
        host.Help();
        // The claimed small crate has a one-hour timer (see the 1.0 hours checked below), so its
        // countdown already reads 00:59.
        Assert.Contains("00:59:", Open(host, "MissionWidget.GetCrate"));
        Assert.Contains("[WATCH VIDEO TO OPEN]", Open(host, "MissionCanvas.ShowBoxPopup SmallCrate"));

        // The reveal gives one piece of a card that needs three, shown as 1/3.
        string reveal = Open(host, "CratePopup.OpenCrateButtonClick 1", 10);
        Assert.Contains("YOU GOT 1 PIECES", reveal);
        Assert.Contains("1/3", reveal);
        Assert.DoesNotContain("VerticalBoxOpenCanvas", Open(host, "VerticalBoxOpenCanvas.claimReward 0"));
        Assert.True(TuningManager.Instance.lowCrate.crateEmpty);
        // The piece count summed over all paint jobs is exactly 1, so the crate gave only the
        // single piece it showed.
        Assert.Equal(1, TuningManager.PaintJobs.Sum(p => ProtectedPlayerPrefs.GetInt(p.KeyID, 0)));
        Assert.Equal(4500, Profile.Instance.CurrentSc);
    }

    [Fact]
    public void AlbumFiltersCardsShowsOneAndUpgradesASkillWithFragments()
    {
        using GameHost host = TestHost.Guest();
        Profile.Instance.tutorials[11] = true;
        // With its speed at 0, this paint is hidden by the SPEED filter below and shown again when
        // the filter is clicked off.
        TuningManager.PaintJobs.First(p => p.NameID == "Gus Morgan Paint").SetTuning("speed", 0);
        // A paint job of its own: its id is no driver's.
        TuningManager.PaintJobs.Add(new PaintjobTuning(40, "1\tc\tSolo Paint\t0.05\t0.05\t0.05\t0.05\t0.05\t0.05\t0.05\t0.05\t500\t3\t50\tSolo\t\tSolo_paint\t99".Split('\t')));
        string album = Open(host, "MainMenuCanvas.ShowAlbum");
        Assert.Contains("[Cole Mason Paint]", album);
        Assert.Contains("[Solo Paint]", album);
        // Option 2 of each dropdown picks paint jobs and tier 2, which the heading checked below
        // shows.
        host.Run("select TypeFilter 2");
        host.Run("select TierFilter 2");
        string tier2Paints = host.Screen();
        Assert.Contains("PAINT JOBS\n        TIER 2\n", tier2Paints);
        Assert.Contains("[Eli Brooks Paint]", tier2Paints);
        Assert.DoesNotContain("[Cole Mason", tier2Paints);
        Assert.Equal(4, tier2Paints.Split('\n').Count(l => l.EndsWith(" Paint]")));
        host.Run("click SPEED");
        Assert.DoesNotContain("[Gus Morgan Paint]", host.Screen());
        Assert.Contains("[Cole Mason]", host.Screen());
        host.Run("click SPEED");
        Assert.Contains("[Gus Morgan Paint]", host.Screen());

        host.Run("click Eli Brooks Paint");
        // Assert.Single fails unless exactly one screen line mentions a paint, so the large view
        // shows only the chosen card.
        Assert.Equal("Eli Brooks Paint", Assert.Single(host.Screen().Split('\n'), l => l.Contains(" Paint")).Trim());
        host.Run("click Back");
        host.Run("click DRIVER SKILLS");

        // With no fragments the upgrade is refused, and the popup's negative button closes it.
        Assert.Contains("Not enough fragments", Open(host, "SkillCardLarge.ShowUpgradeSpellPopup 0"));
        host.Tap("PopupCanvas.NegativeEvent");
        Profile.Instance.Fragment = 60;
        // 60 fragments pay for one raise that leaves 10, so the raise costs 50, and the skill then
        // shows level [1].
        Assert.Contains("Raise this skill", Open(host, "SkillCardLarge.ShowUpgradeSpellPopup 0"));
        Assert.Contains("[1]", Open(host, "PopupCanvas.PositiveEvent"));
        Assert.Equal(10, (int)Profile.Instance.Fragment);
        // General skills are stored as index, colon, value, then a bar; index 0 is the skill
        // raised by popup 0, which now holds 0.01.
        Assert.Equal("0:0.01|", ProtectedPlayerPrefs.GetString("GeneralSkills"));

        // Once speed is at MAX_GENERAL_SKILL, the same popup reports the maximum instead of
        // offering a raise.
        TuningManager.Instance.SetGeneralSkillValue(SkillType.Speed, TuningManager.MAX_GENERAL_SKILL);
        Assert.Contains("at its maximum", Open(host, "SkillCardLarge.ShowUpgradeSpellPopup 0"));
    }

    [Fact]
    public void AlbumShowsItsHelpOnTheFirstVisitOnly()
    {
        using GameHost host = TestHost.Guest();
        Open(host, "MainMenuCanvas.ShowAlbum");
        // Each Escape with one frame moves the first-visit help on by one of its three steps.
        foreach (string step in new[] { "Tap a card to see it large", "one card type, one tier", "the cards you own" })
        {
            Assert.Contains(step, host.Screen());
            host.Run("key Escape");
            host.Run("frames 1");
        }
        string album = host.Screen();
        Assert.DoesNotContain("GuiTutorialCanvas", album);
        Assert.Contains("[Cole Mason Paint]", album);
        Assert.Contains("[SPEED]", album);
        host.Run("key Escape");
        host.Run("frames 2");
        // Reopening the album after leaving shows no help, because it has already been seen once.
        Assert.DoesNotContain("GuiTutorialCanvas", Open(host, "MainMenuCanvas.ShowAlbum"));
    }

    [Fact]
    public void CompletedAchievementsPayTheirRewardsOnce()
    {
        using GameHost host = TestHost.Guest();
        // Setting one step on each of the two achievements completes them, which gives the two
        // COLLECT lines checked below.
        SocialManager.Instance.AchievementSetActualStep("Social Friend", 1);
        SocialManager.Instance.AchievementSetActualStep("Watch Out!", 1);
        string list = Open(host, "MainMenuCanvas.ShowAchievements");
        Assert.Contains("Log in with Facebook 1 time", list);
        Assert.Equal(2, list.Split('\n').Count(l => l.Contains("[COLLECT]")));

        Open(host, "AchiCard.CollectReward", 5);
        // Two collects of five frames each pay both achievements, after which the screen shows
        // COMPLETED.
        Assert.Contains("COMPLETED", Open(host, "AchiCard.CollectReward", 5));
        Assert.Equal(75, Profile.Instance.CurrentGold);
        Open(host, "AchievementCanvas.BackToMain");
        Assert.DoesNotContain("[COLLECT]", Open(host, "MainMenuCanvas.ShowAchievements"));
        Assert.Equal(2, ProtectedPlayerPrefs.GetInt("Achievement_Social Friend", 0));
    }

    [Fact]
    public void CardGameOpensFromTheMenuAndCloses()
    {
        using GameHost host = TestHost.Guest();
        Assert.Contains("CARD GAME", Open(host, "MainMenuCanvas.ShowGame"));
        string menu = Open(host, "CardGame.BackToMenu");
        Assert.DoesNotContain("== CardGameCanvas", menu);
        Assert.Contains("== MainMenuCanvas", menu);
    }

    [Fact]
    public void CrateTimersSetHowACrateOpensAndAFullSlotRefuses()
    {
        // The data folder is kept so that the second host, started on it later, finds the crates
        // the first host left.
        string data = TestHost.NewFolder();
        using (GameHost host = TestHost.Guest(data))
        {
            Objectives o = Objectives.Instance;
            o.easy.DebugComplated();
            o.medium.DebugComplated();
            o.hard.DebugComplated();
            Open(host, "MainMenuCanvas.MissionsMode");
            host.Help();
            foreach (string tile in new[] { "EASY CRATE", "MEDIUM CRATE", "HARD CRATE" })
                host.Run("click " + tile);
            TuningManager tm = TuningManager.Instance;
            Assert.Equal(new[] { 1.0, 2, 4 }, new[] { tm.lowCrate, tm.mediumCrate, tm.heavyCrate }.Select(c => c.Timer.TotalHours));
            // Completing easy again while its crate still occupies the slot makes GetCrate report
            // SLOT FULL.
            o.easy.DebugComplated();
            Open(host, "MissionCanvas.BackToMenu");
            host.Help();
            Open(host, "MainMenuCanvas.MissionsMode");
            Assert.Contains("SLOT FULL", Open(host, "MissionWidget.GetCrate"));
            Open(host, "PopupCanvas.PositiveEvent");

            // While their timers run, the small crate opens for 10 gold, the medium for 3000 cash
            // and the large for 50.
            Assert.Contains("[10]", Open(host, "MissionCanvas.ShowBoxPopup SmallCrate"));
            Open(host, "CratePopup.Hide");
            Assert.Contains("[OPEN FOR 3000 CASH]", Open(host, "MissionCanvas.ShowBoxPopup MediumCrate"));
            Open(host, "CratePopup.Hide");
            Assert.Contains("[50]", Open(host, "MissionCanvas.ShowBoxPopup LargeCrate"));
            Open(host, "CratePopup.OpenCrateButtonClick 2");
            Assert.Contains("== VerticalBoxOpenCanvas", Open(host, "PopupCanvas.PositiveEvent", 10));
            Assert.True(tm.heavyCrate.crateEmpty);
            // Gold starts at 60, drops by the 50 paid to open the large crate, then rises by the
            // crate's base gold.
            Assert.Equal(60 - 50 + tm.LargeLootCrateBaseHC, Profile.Instance.CurrentGold);
        }
        // 2.5 hours passes the small and medium timers (1 and 2 hours), and the large crate was
        // already opened, so two crates read READY.
        using (GameHost host = TestHost.Start(data, clockAhead: 2.5))
        {
            host.Run("frames 60");
            Assert.Equal(2, Open(host, "MainMenuCanvas.MissionsMode").Split('\n').Count(l => l.Trim() == "READY"));
            Assert.Contains("[OPEN]", Open(host, "MissionCanvas.ShowBoxPopup MediumCrate"));
            Assert.Contains("YOU GOT", Open(host, "CratePopup.OpenCrateButtonClick 0", 10));
            Assert.True(TuningManager.Instance.mediumCrate.crateEmpty);
        }
    }

    [Fact]
    public void LootTablesWeighCardsByRarityAndCollection()
    {
        using GameHost host = TestHost.Guest();
        // The fixed seed makes the random drops below repeat from run to run.
        UnityEngine.Random.InitState(3);
        var paints = TuningManager.PaintJobs;
        Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal(eRarity.Common, new LootTable(eRarity.Uncommon, paints, eCrateType.small, false).DroppedItem.Rarity));

        BaseTuning alex = TuningManager.Pilots.First(p => p.NameID == "Alex Reed");
        ProtectedPlayerPrefs.SetInt(alex.KeyID, alex.Pieces);
        // Of 2000 epic drops, commons should be about 70 percent (1300 to 1500), and each rarer
        // rarity should drop less often than the one before but at least once.
        var drops = Enumerable.Range(0, 2000).Select(_ => new LootTable(eRarity.Epic, TuningManager.Pilots, eCrateType.small, true).DroppedItem).ToList();
        int[] byRarity = Enumerable.Range(0, 4).Select(r => drops.Count(d => (int)d.Rarity == r)).ToArray();
        Assert.InRange(byRarity[0], 1300, 1500);
        Assert.True(byRarity[1] > byRarity[2] && byRarity[2] > byRarity[3] && byRarity[3] > 0);
        // Alex Reed is already fully collected, and the locked Ben Carter card must drop three to
        // five times as often, so owned cards are weighted down.
        int owned = drops.Count(d => d == alex), locked = drops.Count(d => d.NameID == "Ben Carter");
        Assert.InRange(locked, 3 * owned, 5 * owned);
    }
}
