/*
 * Drives the shop, daily reward and offer screens of an in-process game host by pressing handlers,
 * then checks the saved values and the screen text. Shop starts a guest that is past its first run
 * and opens the shop. Confirm answers the open popup and pulls the billing product id out of the
 * captured console log. A test passes that id to Billing.SetPaid so that the next confirm of the
 * same item succeeds. Tests that span several days share one data folder and reopen it with
 * Returning, which moves the server clock ahead by a number of hours. Saved reads the protected
 * prefs, so the checks see what was stored and not only the in-memory profile.
 */
using System;
using System.Text.RegularExpressions;
using Protection;
using Xunit;

[Collection("engine")]
public class ShopTests
{
    /// <summary>Answers yes to the open popup; returns the product id billing was asked for, if any.</summary>
    static string Confirm(GameHost host)
    {
        // The yes handler is tapped inside TestHost.Log, so the billing request line it writes to
        // the console is captured.
        string log = TestHost.Log(() => host.Tap("PopupCanvas.PositiveEvent"));
        // The group holds the text after the billing prefix up to the first whitespace; when the
        // popup made no billing request, the match fails and the id comes back empty.
        return Regex.Match(log, @"Billing\.BuyProduct: (\S+)").Groups[1].Value;
    }

    /// <summary>
    /// Passing a shared data folder and clock offset lets a later Returning host reopen the same
    /// player.
    /// </summary>
    static GameHost Shop(string data = null, double clockAhead = 0)
    {
        GameHost host = TestHost.Guest(data, clockAhead);
        host.Tap("MainMenuCanvas.ShowShopButton");
        return host;
    }

    /// <summary>The same player back, the server clock hours ahead.</summary>
    static GameHost Returning(string data, double clockAhead)
    {
        // The guest button is not pressed here, because the folder already holds the player; the
        // 80 frames give the start-up time to sign in and load.
        GameHost host = TestHost.Start(data, clockAhead: clockAhead);
        host.Run("frames 80");
        return host;
    }

    static int Saved(string key) => ProtectedPlayerPrefs.GetInt(key);

    /// <summary>Claims the revealed cards once the reveal shows its claim.</summary>
    static void Claim(GameHost host)
    {
        // The tap waits 120 frames so the reveal has time to show its claim button.
        host.Run("frames 120");
        host.Tap("VerticalBoxOpenCanvas.claimReward 0");
    }

    [Fact]
    public void BillingGrantsOnlyWhatWasPaid()
    {
        using GameHost host = Shop();
        // The first attempt is not marked paid, so gold stays at the new profile's 60.
        host.Tap("ShopCanvas.BuyHC 1");
        string id = Confirm(host);
        Assert.Equal(60, Saved("Current Gold"));

        // With this id marked paid, the next confirm goes through: 60 + 200 = 260.
        Microtransactions.Billing.SetPaid(id);
        host.Tap("ShopCanvas.BuyHC 1");
        Confirm(host);
        Assert.Equal(260, Saved("Current Gold"));

        // The offer's first confirm is unpaid and grants nothing; its id is marked paid for the
        // retry.
        host.Tap("ShopCanvas.BuyOffer StarterOffer");
        Microtransactions.Billing.SetPaid(Confirm(host));
        Assert.Equal(260, Saved("Current Gold"));
        host.Tap("ShopCanvas.BuyOffer StarterOffer");
        Confirm(host);
        // The paid starter offer takes gold from 260 to 3260, and once bought it no longer appears
        // in the shop.
        Assert.Equal((3260, 153500), (Saved("Current Gold"), Saved("totalcoins")));
        Assert.DoesNotContain("STARTER PACK", host.Screen());

        // A failed pack purchase lets go of the blocker too.
        FloatingNotificationCanvas.Instance.SetBlocker(true);
        // This offer's id is never marked paid, so the confirm fails and gold stays at 3260.
        host.Tap("ShopCanvas.BuyOffer UltimateOffer");
        Confirm(host);
        Assert.False(FloatingNotificationCanvas.Instance.transform.Find("Blocker").gameObject.activeSelf);
        Assert.Equal(3260, Saved("Current Gold"));
    }

    [Fact]
    public void GoldBuysCashAndShortGoldShowsItsPopup()
    {
        using GameHost host = Shop();
        host.Tap("ShopCanvas.ShowShopSubMenu 1");
        // Item 5 costs more gold than the 60 a new profile holds, so the short-gold popup shows
        // and cash stays at 3500.
        host.Tap("ShopCanvas.AddCoin 5");
        Confirm(host);
        Assert.Contains("You don't have enough gold.", host.Screen());
        Assert.Equal(3500, Profile.Instance.CurrentSc);
        // Escape and one frame close the popup before the retry.
        host.Run("key Escape");
        host.Run("frames 1");

        Profile.Instance.AddGold(200);
        host.Tap("ShopCanvas.AddCoin 5");
        Confirm(host);
        // 60 + 200 = 260 gold; the purchase costs 200 gold and brings 10000 cash: 260 - 200 = 60,
        // and 3500 + 10000 = 13500.
        Assert.Equal((60, 13500), (Profile.Instance.CurrentGold, Profile.Instance.CurrentSc));
    }

    [Fact]
    public void PacksPutPiecesInTheAlbum()
    {
        using GameHost host = Shop();
        // A chosen driver is set before the drops, and gold and cash are raised to 260 and 23500
        // to pay for both.
        Profile.Instance.selectedDriver = 1;
        Profile.Instance.AddGold(200);
        Profile.Instance.AddSc(20000);
        host.Tap("ShopCanvas.ShowShopSubMenu 2");
        host.Tap("ShopCanvas.DropPilot 3");
        Confirm(host);
        // Each drop's cards must be claimed before the next purchase.
        Claim(host);
        host.Tap("ShopCanvas.DropPaintjob 3");
        Confirm(host);
        Claim(host);
        // Tier 3 holds one driver and one paint job: each gets the pack's five pieces.
        Assert.Equal((5, 5), (Saved("PilotCardIvan Lowe"), Saved("PaintCardIvan Lowe Paint")));
        // Together the two tier-3 drops took 130 gold and 13000 cash.
        Assert.Equal((130, 10500), (Profile.Instance.CurrentGold, Profile.Instance.CurrentSc));

        // The welcome pack, paid, brings its driver and paint job whole.
        host.Tap("ShopCanvas.ShowShopSubMenu 0");
        host.Tap("ShopCanvas.BuyOffer WelcomeOffer");
        // Same pattern as the other paid offers: the first confirm is unpaid, and the retry with
        // the id paid delivers the pack.
        Microtransactions.Billing.SetPaid(Confirm(host));
        host.Tap("ShopCanvas.BuyOffer WelcomeOffer");
        Confirm(host);
        Assert.Equal((20, 24), (Saved("PilotCardFinn Hayes"), Saved("PaintCardGus Morgan Paint")));
    }

    [Fact]
    public void TierPackSpreadsFivePiecesAndAFullCardsShareBecomesFragments()
    {
        using GameHost host = Shop();
        Profile.Instance.selectedDriver = 1;
        // Saving five pieces for one driver before the drop makes that card count as full for the
        // roll.
        ProtectedPlayerPrefs.SetValue("PilotCardAlex Reed", 5);
        // 60 + 440 gold pays for the tier-1 drop.
        Profile.Instance.AddGold(440);
        host.Tap("ShopCanvas.ShowShopSubMenu 2");
        host.Tap("ShopCanvas.DropPilot 1");
        Confirm(host);
        // The frames let the reveal run without claiming; the checks read what the roll saved.
        host.Run("frames 120");
        // Alex Reed is full: his roll is paid back as fragments and the five pieces go to the others.
        Assert.Equal(5, Saved("PilotCardAlex Reed"));
        // However the roll split them, the other three drivers' counts add up to the pack's five.
        Assert.Equal(5, Saved("PilotCardBen Carter") + Saved("PilotCardCole Mason") + Saved("PilotCardHank Ellis"));
        Assert.Contains("THE PIECES BECOME FRAGMENTS", host.Screen());
    }

    [Fact]
    public void FuelFragmentsAndTicketsForGoldOrVideo()
    {
        using GameHost host = Shop();
        // Empties the energy, so the final charge counts only what these purchases added.
        Profile.Energy.Decrease(Profile.Energy.Charge);
        host.Tap("ShopCanvas.ShowShopSubMenu 3");
        // The False taps go through with no popup to confirm; the True taps and the fragment
        // purchase go through Confirm.
        host.Tap("ShopCanvas.BuyFuel False");
        host.Tap("ShopCanvas.MonsterTicket False");
        host.Tap("ShopCanvas.BuyFragment 1");
        Confirm(host);
        host.Tap("ShopCanvas.BuyFuel True");
        Confirm(host);
        host.Tap("ShopCanvas.MonsterTicket True");
        Confirm(host);
        Assert.Contains("You don't have enough gold.", host.Screen());
        // The gold ticket finds gold short, so the single ticket comes from the False tap, and 60
        // gold fell to 20 across the fragment and the True fuel purchase.
        Assert.Equal((5, 1, 11, 20), (Profile.Energy.Charge, (int)Profile.Instance.monsterTickets, (int)Profile.Instance.Fragment, Profile.Instance.CurrentGold));
        Assert.Equal(1, Saved("MonsterTickets"));
    }

    [Fact]
    public void GiftVideoPaysThreeTimesADay()
    {
        string data = TestHost.NewFolder();
        // The clock starts at the next noon, so the 12- and 24-minute steps stay on the same
        // server day.
        double noon = TestHost.ToNoon;
        using (GameHost host = Shop(data, noon))
        {
            host.Tap("ShopCanvas.BuyOffer GiftOffer");
            // The second tap falls inside the wait, so only one gift is paid: 60 + 10 = 70.
            host.Tap("ShopCanvas.BuyOffer GiftOffer");
            Assert.Contains("Time until next gift: 0h 9m", host.Screen());
            Assert.Equal(70, Saved("Current Gold"));
        }
        // Ten minutes apart, the second and third gifts; the fourth waits for the next day.
        foreach (double hours in new[] { 0.2, 0.4, 24 })
        {
            using GameHost host = Returning(data, noon + hours);
            // Only on a new day does the daily reward popup greet the start, and it must be closed
            // first.
            if (hours == 24)
                host.Tap("DailyRewardPopup.Close");
            host.Tap("MainMenuCanvas.ShowShopButton");
            host.Tap("ShopCanvas.BuyOffer GiftOffer");
            // After the third gift of the day, the wait runs to the next day, about 11 hours from
            // 12:24.
            if (hours == 0.4)
                Assert.Contains("Time until next gift: 11h", host.Screen());
        }
        // Four gifts of 10 gold each take 60 to 100.
        Assert.Equal((100, 2), (Saved("Current Gold"), Saved("dailyShopGiftCount")));
    }

    [Fact]
    public void RestoreBringsBackNoAds()
    {
        using GameHost host = Shop();
        host.Tap("ShopCanvas.BuyNOADS");
        // The id is kept from the unpaid attempt so restore can find it once it is marked paid.
        string id = Confirm(host);
        // Clearing the flag shows that the restore sets it again.
        Profile.Instance.noAds = false;
        Microtransactions.Billing.SetPaid(id);
        host.Tap("ShopCanvas.RestorePurchase");
        Assert.Contains("PURCHASES RESTORED", host.Screen());
        Assert.True(Profile.Instance.noAds);
    }

    [Fact]
    public void GoldSubscriptionPaysOnBuyingAndEachNewDay()
    {
        string data = TestHost.NewFolder();
        using (GameHost host = Shop(data))
        {
            host.Tap("ShopCanvas.BuyHC 7");
            Microtransactions.Billing.SetPaid(Confirm(host));
            host.Tap("ShopCanvas.BuyHC 7");
            Confirm(host);
            // Once paid, the subscription pays on buying: 60 + 80 = 140.
            Assert.Equal(140, Saved("Current Gold"));
            host.Tap("ShopCanvas.BuyHC 7");
            // While the subscription is active, a further tap shows the notice instead of a popup.
            Assert.Contains("ALREADY ACTIVE", host.Screen());
        }
        using (GameHost host = Returning(data, 25))
            Assert.Equal(220, Saved("Current Gold"));
    }

    [Fact]
    public void DailyRewardAndWelcomeGiftOnANewDay()
    {
        string data = TestHost.NewFolder();
        using (GameHost host = TestHost.Guest(data))
        {
            // The first run took day 1's cash; opened again the same day, the calendar offers no claim.
            Assert.Equal((3500, 1), (Saved("totalcoins"), Saved("Current Daily Reward Day")));
            host.Tap("MainMenuCanvas.ShowDailyRewardCalendar");
            Assert.Contains("DAY 2: 5 FRAGMENTS (TOMORROW)", host.Screen());
            Assert.DoesNotContain("[CLAIM]", host.Screen());
            host.Tap("DailyRewardPopup.Close");
            Assert.DoesNotContain("== DailyRewardPopup", host.Screen());
        }
        using (GameHost host = Returning(data, 24))
        {
            // On a new day the calendar shows at start, so its text is on the screen.
            string screen = host.Screen();
            Assert.Contains("DAY 1: 500 CASH (TAKEN)", screen);
            Assert.Contains("DAY 2: 5 FRAGMENTS (TODAY)", screen);
            host.Tap("DailyRewardPopup.Claim");
            // The day-2 claim adds 5 fragments: 10 + 5 = 15.
            Assert.Equal(15, Saved("Fragment"));

            // With the counter at 1, coming back to the menu brings up the welcome gift.
            Profile.Instance.racesBettwenPopups = 1;
            host.Tap("MainMenuCanvas.ShowShopButton");
            host.Tap("ShopCanvas.BackToMenu");
            Assert.Contains("100 GOLD AND 10000 CASH", host.Screen());
            host.Tap("WelcomeGift.Claim");
            // The gift adds 100 gold: 60 + 100 = 160.
            Assert.Equal((160, 1), (Saved("Current Gold"), Saved("welcomaGiftDays")));
        }
    }

    [Fact]
    public void TimeLimitedOffersRotateEveryThreeDays()
    {
        string data = TestHost.NewFolder();
        long end;
        using (GameHost host = Shop(data))
        {
            // The offer end is saved when the shop first opens; the later checks compare against
            // it.
            end = ProtectedPlayerPrefs.GetLong("TimeLimitedOffer0_End");
            Assert.Contains("Offer expires in 2d", host.Screen());
            Profile.Instance.selectedDriver = 1;
            // Gold and cash are raised so the offer's price can be paid.
            Profile.Instance.AddGold(10000);
            Profile.Instance.AddSc(100000);
            host.Tap("ShopCanvas.BuyOffer TimeLimitedOffer0");
            Confirm(host);
            Assert.Contains("Time until next offer", host.Screen());
            Claim(host);
            host.Tap("ShopCanvas.BackToMenu");
            // A never-saved card-limited offer saves its inspector price (none given: 0), not -1.
            Assert.Equal(0, ProtectedPlayerPrefs.GetInt("StarterOffer_Price", -2));
            // Opened on another page (a driver change short of cash goes to the cash packs), the
            // offers are never loaded and leave what they saved alone.
            Profile.Instance.SpendSc(Profile.Instance.CurrentSc, false);
            host.Tap("HeaderCanvas.AvatarClick");
            host.Run("click AvatarCard(Clone) 2");
            host.Tap("DriverPickerBuilder.SelectDriver");
            Confirm(host);
            Assert.Contains("[MONEY BOOST", host.Screen());
            host.Tap("ShopCanvas.BackToMenu");
            Assert.True(ProtectedPlayerPrefs.GetBool("TimeLimitedOffer0_alreadyBought"));
            // Opening the cash page left the bought flag and the saved end untouched.
            Assert.Equal(end, ProtectedPlayerPrefs.GetLong("TimeLimitedOffer0_End"));
        }
        using (GameHost host = Returning(data, 73))
        {
            host.Tap("DailyRewardPopup.Close");
            host.Tap("MainMenuCanvas.ShowShopButton");
            // 73 hours passes the end, so the offer rotates: the end moves forward by exactly 72
            // hours and the bought flag is cleared.
            Assert.Equal(new DateTime(end).AddHours(72).Ticks, ProtectedPlayerPrefs.GetLong("TimeLimitedOffer0_End"));
            Assert.False(ProtectedPlayerPrefs.GetBool("TimeLimitedOffer0_alreadyBought"));
        }
    }
}
