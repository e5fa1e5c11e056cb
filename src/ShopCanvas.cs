/*
 * Runs the shop screen. It switches between sub-menu panels, fills pack price labels from tuning
 * tables, and turns each shop button into a confirmation popup that either starts a store purchase
 * or spends in-game gold or cash. Most purchase paths work the same way: the popup's confirm
 * callback runs the purchase, and only on success are rewards added to the shared Profile,
 * analytics events recorded and the profile saved. Store callbacks release the floating
 * notification blocker whether or not the purchase succeeded. Start caches the Profile that most
 * handlers use, and Update resets the daily gift allowance on each new server day and toggles the
 * gift and fuel indicators every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using Microtransactions;
using System.Globalization;
using Protection;

public class ShopCanvas : MonoBehaviour
{
	/// <summary>
	/// Minutes until the next gift opens after a watched gift video, used only while gifts remain
	/// for the current day.
	/// </summary>
	[SerializeField]
	private int giftTimeInMinutes = 10;

	/// <summary>
	/// Sub-menu panels indexed by menu id. ShowShopSubMenu activates exactly one of them, and
	/// SetCardPrizes reads the pack buttons under index 2.
	/// </summary>
	[SerializeField]
	private GameObject[] menus;

	/// <summary>
	/// Currency icon exposed read-only through SC.
	/// </summary>
	[SerializeField]
	private Sprite sc;

	/// <summary>
	/// Currency icon exposed read-only through HC.
	/// </summary>
	[SerializeField]
	private Sprite hc;

	/// <summary>
	/// Offers that BackToMenu saves when the player leaves the shop.
	/// </summary>
	[SerializeField]
	private Offer[] Offers;

	[SerializeField]
	private GameObject offerNotifier;

	[SerializeField]
	private GameObject giftNotification;

	/// <summary>
	/// Tab buttons indexed in parallel with menus, so SetSubMenu can highlight the tab for the
	/// panel it opens.
	/// </summary>
	[SerializeField]
	private ButtonActivationController[] buttonActivations;

	[SerializeField]
	private ScrollToCenter selectScroller;

	/// <summary>
	/// Moment after which the gift indicators may show. It is loaded from protected prefs in Start,
	/// defaults to the current server time when the key is missing, and is reloaded after each
	/// gift.
	/// </summary>
	private DateTime giftNotifTime;

	[SerializeField]
	private GameObject giftVideoButton;

	[SerializeField]
	private GameObject fuelVideoButton;

	[SerializeField]
	private GameObject monsterTicketVideoButton;

	/// <summary>
	/// Shown while energy is full, which matches BuyFuel: its video path does nothing when energy
	/// is already full.
	/// </summary>
	[SerializeField]
	private GameObject VideoFuelLock;

	/// <summary>
	/// Cached in Start. Purchase callbacks and Update read it, so it must be set before any button
	/// handler runs.
	/// </summary>
	private Profile profile;

	/// <summary>
	/// This field and the two below point at specific offers so RestorePurchase can hide restored
	/// packs and mark them bought.
	/// </summary>
	[SerializeField]
	private Offer offerWelcome;

	[SerializeField]
	private Offer offerStarter;

	[SerializeField]
	private Offer offerUltimate;

	public Sprite SC
	{
		get
		{
			return sc;
		}
	}

	public Sprite HC
	{
		get
		{
			return hc;
		}
	}

	/// <summary>
	/// Fills price labels for every child of menus[2] whose name carries a pack number. For
	/// example, "CardPack3" gives 3, which reads DriversPackPrices[2], and "CarPack1" reads
	/// PaintPackPrices[0]. Children without a "Text" node are skipped, and a value of 0 leaves the
	/// existing label alone. Int32.Parse throws if the text after the prefix is not a number.
	/// </summary>
	private void SetCardPrizes()
	{
		foreach (Transform item in menus[2].transform)
		{
			String name = item.name;

			Transform textNode = item.Find("Text");
			if (textNode != null)
			{
				int value = 0;
				if (name.Contains("CardPack"))
				{
					var cardPackstr = name.Replace("CardPack", String.Empty);
					int cardPack = Int32.Parse(cardPackstr);

					value = TuningManager.Instance.DriversPackPrices[cardPack - 1];
				}
				else if (name.Contains("CarPack"))
				{
					var carPackStr = name.Replace("CarPack", String.Empty);
					int carPack = Int32.Parse(carPackStr);

					value = TuningManager.Instance.PaintPackPrices[carPack - 1];
				}

				if (value > 0)
				{
					// en-US grouping gives fixed comma separators, so 12500 is shown as "12,500".
					textNode.GetComponentInChildren<Text>().text = value.ToString("N0", new CultureInfo("en-US"));

				}
			}
		}
	}

	// Use this for initialization
	void Start()
	{
		// Cached before anything reads it, because later handlers and Update use the field rather
		// than Profile.Instance.
		profile = Profile.Instance;

		// Restores the gift start time from its stored tick count, falling back to the current
		// server time.
		giftNotifTime = new DateTime(ProtectedPlayerPrefs.GetLong("Gift_Start", SetupManager.ServerTime.Ticks));

		SetCardPrizes();
	}

	private void OnEnable()
	{
		// Registered only while the canvas is enabled and removed in OnDisable, so the escape key
		// calls BackToMenu only while the shop is active.
		CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
	}

	private void OnDisable()
	{
		CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
	}

	public void BackToMenu()
	{
		// If the shop was itself the last mode, this returns to the main menu instead of reopening
		// the shop.
		MainMenuCanvas.menuMode = MainMenuCanvas.lastMenuMode == mainMenuState.shop ? mainMenuState.main : MainMenuCanvas.lastMenuMode;
		CanvasManager.Instance.DestroyShopCanvas();
		CanvasManager.Instance.CreateMainMenuCanvas();
		CanvasManager.Instance.EnableMenu3d(true);
		// Offer state and the profile are saved on every exit through this method.
		foreach (Offer offer in Offers)
		{
			offer.Save();
		}
		SetupManager.Instance.SaveProfile();
	}

	public void ShowOptions()
	{
		CanvasManager.Instance.CreateOptionsCanvas();
		CanvasManager.Instance.DestroyMainMenuCanvas();
		CanvasManager.Instance.EnableMenu3d(false);
	}

	/// <summary>
	/// Opens panel id and highlights its tab. scrollTo is a child index inside that panel; 0 means
	/// no snap. The snap runs after ShowShopSubMenu's ResetPosition, so the snapped position is the
	/// one that stays.
	/// </summary>
	public void SetSubMenu(int id, int scrollTo = 0)
	{
		ShowShopSubMenu(id);
		buttonActivations[id].Select();
		if (selectScroller != null && scrollTo > 0)
		{
			selectScroller.SnapTo(menus[id].transform.GetChild(scrollTo).gameObject.GetComponent<RectTransform>());
		}
	}

	/// <summary>
	/// Activates only menus[id] and deactivates all the others. If id is out of range, every panel
	/// is hidden.
	/// </summary>
	public void ShowShopSubMenu(int id)
	{
		for (int i = 0; i < menus.Length; i++)
		{
			if (i == id)
			{
				menus[i].SetActive(true);
			}
			else
			{
				menus[i].SetActive(false);
			}
		}
		selectScroller.ResetPosition();
	}

	/// <summary>
	/// Same as the int overload; the enum's integer values must follow the order of the menus
	/// array.
	/// </summary>
	public void ShowShopSubMenu(ShopMenus menuType)
	{
		for (int i = 0; i < menus.Length; i++)
		{
			if (i == (int)menuType)
			{
				menus[i].SetActive(true);
			}
			else
			{
				menus[i].SetActive(false);
			}
		}
		selectScroller.ResetPosition();
	}

	/// <summary>
	/// A confirmed popup starts the store purchase. Success sets noAds and saves the profile, and
	/// the blocker is cleared on both outcomes.
	/// </summary>
	public void BuyNOADS()
	{
		CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.no_ads", (Microtransactions.BuyProductResult result) =>
			{
				if (result.success)
				{
					Profile.Instance.noAds = true;
					SetupManager.Instance.SaveProfile();
				}
				FloatingNotificationCanvas.Instance.SetBlocker(false);
			});
		},
		CanvasManager.Instance.DestroyPopupCanvas, false, true, "$0.99", false);
	}

	/// <summary>
	/// Gold packs. strArray holds the price label for each pack number, with slot 0 unused. It is
	/// read only inside a matching case, so pack values outside 1 to 7 do nothing. Every successful
	/// pack also sets noAds.
	/// </summary>
	public void BuyHC(int pack)
	{
		string[] strArray = new string[8]
		{
			string.Empty,
			"$1.99",
			"$4.99",
			"$9.99",
			"$19.99",
			"$49.99",
			"$99.99",
			"$9.99"
		};
		switch (pack)
		{
			case 1:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_1", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(200, true);
							// For pack 1 this records "shop.purchase.goldpack_1.2" and
							// "resource.gold.gained.shop.goldpack_1.200".
							RecordShopEvent(true, pack, 200, 2);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 2:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_2", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(500, true);
							RecordShopEvent(true, pack, 500, 5);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 3:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_3", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(1100, true);
							RecordShopEvent(true, pack, 1100, 10);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 4:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_4", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(2600, true);
							RecordShopEvent(true, pack, 2600, 20);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 5:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_5", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(7000, true);
							RecordShopEvent(true, pack, 7000, 50);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 6:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_hc_6", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddGold(15000, true);
							RecordShopEvent(true, pack, 15000, 100);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			// Subscription pack. It is offered only when no gold subscription is active; otherwise
			// an information popup appears instead of a purchase.
			case 7:
				if (!Profile.Instance.hcSubscriptionActive)
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
					{
						InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_gold_sub", true, (Microtransactions.BuyProductResult result) =>
						{
							if (result.success)
							{
								profile.noAds = true;
								UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.goldpack.goldpack_7.10", null);
								// Grants the first subscription reward and marks the subscription
								// active.
								GoldSubscription();
							}
							FloatingNotificationCanvas.Instance.SetBlocker(false);
						});
					}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				}
				else
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_21", "Popup::Message_23", "Button::Ok", null, null, false, true, string.Empty, false);
				}
				break;
		}
	}

	/// <summary>
	/// Soft-cash packs. Packs 1 to 4 are store purchases. Packs 5 and 6 swap gold for cash inside
	/// the game and have no store callback. Pack 7 starts the doubler purchase. Any other pack
	/// value does nothing.
	/// </summary>
	public void AddCoin(int pack)
	{
		string[] strArray = new string[8]
		{
			string.Empty,
			"$0.99",
			"$9.99",
			"$49.99",
			"$99.99",
			"200 Gold",
			"2000 Gold",
			"$4.99"
		};
		switch (pack)
		{
			case 1:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_cash_1", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddSc(5000, true);
							RecordShopEvent(false, pack, 5000, 100);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 2:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_cash_2", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddSc(55000, true);
							RecordShopEvent(false, pack, 55000, 1000);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 3:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_cash_3", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddSc(350000, true);
							RecordShopEvent(false, pack, 350000, 5000);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 4:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_cash_4", true, (Microtransactions.BuyProductResult result) =>
					{
						if (result.success)
						{
							profile.noAds = true;
							profile.AddSc(750000, true);
							RecordShopEvent(false, pack, 750000, 10000);
							SetupManager.Instance.SaveProfile();
						}
						FloatingNotificationCanvas.Instance.SetBlocker(false);
					});
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 5:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					// SpendGold returning false leaves both balances unchanged and gives no
					// feedback. On success, 200 gold becomes 10000 cash.
					if (profile.SpendGold(200, true))
					{
						profile.AddSc(10000, true);
						// This records "shop.purchase.softcashpack_5.200",
						// "resource.softcash.gained.shop.softcashpack_5.10000" and
						// "resource.gold.spent.softcashpack_5.200".
						RecordShopEvent(false, pack, 10000, 200);
					}
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 6:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					if (profile.SpendGold(2000, true))
					{
						profile.AddSc(52000, true);
						RecordShopEvent(false, pack, 52000, 2000);
					}
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				break;
			case 7:
				// The doubler can be bought only while it is not already active.
				if (!profile.newSubscriptionItemActive)
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
					{
						ScDoubler();
					}, CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
				}
				else
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_21", "Popup::Message_23", "Button::Ok", null, null, false, true, string.Empty, false);
				}
				break;
		}
	}

	/// <summary>
	/// Builds the analytics names from the currency kind, pack id, gained amount and spent figure.
	/// The third event is recorded for soft-cash packs only.
	/// </summary>
	private void RecordShopEvent(bool gold, int id, int gain, int spent)
	{
		UpsightAdManager.Instance.RecordCustomEvent(string.Format("shop.purchase.{0}_{1}.{2}", gold ? "goldpack" : "softcashpack", id, spent), null);
		UpsightAdManager.Instance.RecordCustomEvent(string.Format("resource.{0}.gained.shop.{1}_{2}.{3}", new object[] { gold ? "gold" : "softcash", gold ? "goldpack" : "softcashpack", id, gain }), null);
		if (!gold)
		{
			UpsightAdManager.Instance.RecordCustomEvent(string.Format("resource.gold.spent.softcashpack_{0}.{1}", id, spent), null);
		}
	}

	/// <summary>
	/// tierId is 1-based. Tier 2 reads DriversPackPrices[1], so an out-of-range tier throws before
	/// any popup appears. The price is captured once and used for both the label and the charge.
	/// </summary>
	public void DropPilot(int tierId)
	{
		int price = TuningManager.Instance.DriversPackPrices[tierId - 1];
		CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			// Cards drop only after the gold has been taken, so a failed spend grants nothing.
			if (profile.SpendGold(price, true))
			{
				UpsightAdManager.Instance.RecordCustomEvent(string.Format("resource.gold.spent.shop_driver_{0}.{1}", tierId, price), null);
				TuningManager.Instance.DropTuningFromTier(eTuningType.Pilot, tierId, 5);
			}
		}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format("{0} Gold", price.ToString("N0")), false);
	}

	/// <summary>
	/// Same flow as DropPilot, but it charges soft cash from PaintPackPrices and drops paint cards.
	/// </summary>
	public void DropPaintjob(int tierId)
	{
		int price = TuningManager.Instance.PaintPackPrices[tierId - 1];
		CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			if (profile.SpendSc(price, true))
			{
				UpsightAdManager.Instance.RecordCustomEvent(string.Format("resource.softcash.spent.shop_paint_job_{0}.{1}", tierId, price), null);
				TuningManager.Instance.DropTuningFromTier(eTuningType.Paint, tierId, 5);
			}
		}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format("{0} Cash", price.ToString("N0")), false);
	}

	/// <summary>
	/// Routes an offer to its purchase path by type. Real-money offers show fixed price labels.
	/// Time-limited offers show their price in the currency BuyLimitedOffer charges: gold for
	/// driver types and cash for paint types.
	/// </summary>
	public void BuyOffer(Offer offer)
	{
		switch (offer._offerType)
		{
			case OfferTypes.Welcome:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					BuyWelcomeOffer(offer);
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, "$4.99", false);
				break;
			case OfferTypes.StarterPack:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					BuyStarterPack(offer);
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, "$49.99", false);
				break;
			case OfferTypes.UltimatePack:
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
				{
					BuyUltimatePack(offer);
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, "$99.99", false);
				break;
			case OfferTypes.Timelimited:
				// A time-limited offer already bought shows an information popup instead of a
				// second purchase.
				if (!offer.alreadyBought)
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
					{
						BuyLimitedOffer(offer);
					}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format("{0} {1}", offer.Price.ToString("N0"), offer._timeLimitedType == TimeLimitedOfferType.DriverCard || offer._timeLimitedType == TimeLimitedOfferType.DriverCardPack ? "Gold" : "Cash"), false);
				}
				else
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_25", "Popup::Message_28", "Button::Ok", null, null, false, true, string.Empty, false);
				}
				break;
			case OfferTypes.Gift:
				// Gifts skip the confirmation popup and run only after the offer's start time has
				// passed.
				if (offer.OfferStarted())
				{
					Gift(offer);
				}
				break;
		}
	}

	/// <summary>
	/// When full is true, 20 gold refills energy by ChargeLimit, and a failed spend opens a second
	/// popup. When full is false, a rewarded video adds 2 energy, but only if energy is not already
	/// full; otherwise nothing happens.
	/// </summary>
	public void BuyFuel(bool full)
	{
		if (full)
		{
			CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
			{
				if (profile.SpendGold(20, true))
				{
					Profile.Energy.Increse(Profile.Energy.ChargeLimit);
					SetupManager.Instance.SaveProfile();
					UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.full_fuel", null);
					UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_full_fuel.20", null);
				}
				else
				{
					CanvasManager.Instance.CreatePopupCanvas("Popup::Title_03", "Popup::Message_18", "Button::Ok", null, null, false, true, string.Empty, false);
				}
			}, CanvasManager.Instance.DestroyPopupCanvas, false, true, "20 Gold", false);
		}
		else if (!Profile.Energy.IsFull)
		{
			UpsightAdManager.Instance.ShowRewardedVideo("videofuel", (bool succes) =>
			{
				if (succes)
				{
					Profile.Energy.Increse(2);
					SetupManager.Instance.SaveProfile();
					UpsightAdManager.Instance.RecordCustomEvent("ads.watched.shop.fuel", null);
				}
			});
		}
	}

	/// <summary>
	/// The label is read from strArray before the popup opens, so a pack outside 0 to 3 throws at
	/// once. Pack 0 shows a popup whose confirm does nothing.
	/// </summary>
	public void BuyFragment(int pack)
	{
		string[] strArray = new string[4]
		{
			string.Empty,
			"20 Gold",
			"200 Gold",
			"600 Gold"
		};
		CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			switch (pack)
			{
				case 1:
					if (profile.SpendGold(20, true))
					{
						// Pack rates are 20 gold for 1 fragment, 200 gold for 11, and 600 gold for
						// 35.
						profile.Fragment = (int)profile.Fragment + 1;
						SetupManager.Instance.SaveProfile();
						UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_fragmentpack_1.20", null);
						UpsightAdManager.Instance.RecordCustomEvent("resource.fragment.gained.shop.fragmentpack_1.1", null);
						UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.fragmentpack_1", null);
					}
					break;
				case 2:
					if (profile.SpendGold(200, true))
					{
						profile.Fragment = (int)profile.Fragment + 11;
						SetupManager.Instance.SaveProfile();
						UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_fragmentpack_2.200", null);
						UpsightAdManager.Instance.RecordCustomEvent("resource.fragment.gained.shop.fragmentpack_2.11", null);
						UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.fragmentpack_2", null);
					}
					break;
				case 3:
					if (profile.SpendGold(600, true))
					{
						profile.Fragment = (int)profile.Fragment + 35;
						SetupManager.Instance.SaveProfile();
						UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_fragmentpack_3.600", null);
						UpsightAdManager.Instance.RecordCustomEvent("resource.fragment.gained.shop.fragmentpack_3.35", null);
						UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.fragmentpack_3", null);
					}
					break;
			}
		},
		CanvasManager.Instance.DestroyPopupCanvas, false, true, strArray[pack], false);
	}

	/// <summary>
	/// When pack is true, 50 gold buys 5 tickets after confirmation. When pack is false, a rewarded
	/// video grants 1 ticket with no popup.
	/// </summary>
	public void MonsterTicket(bool pack)
	{
		if (pack)
		{
			CanvasManager.Instance.CreatePopupCanvas("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
			{
				if (profile.SpendGold(50, true))
				{
					profile.monsterTickets = (int)profile.monsterTickets + 5;
					SetupManager.Instance.SaveProfile();
					UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.eventticket_pack", null);
					UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_eventticket_pack.50", null);
				}
			}, CanvasManager.Instance.DestroyPopupCanvas, false, true, "50 Gold", false);
		}
		else
		{
			UpsightAdManager.Instance.ShowRewardedVideo("videoticket", (bool succes) =>
			{
				if (succes)
				{
					profile.monsterTickets = (int)profile.monsterTickets + 1;
					SetupManager.Instance.SaveProfile();
					UpsightAdManager.Instance.RecordCustomEvent("ads.watched.shop.eventticket", null);
				}
			});
		}
	}

	/// <summary>
	/// Starts the gold subscription at the current server time and grants the first 80 gold at
	/// once. The last reward day is set to midnight of the next server day, so a purchase at 14:30
	/// records 00:00 of the following date.
	/// </summary>
	public void GoldSubscription()
	{
		profile.HCsubscriptionStart = SetupManager.ServerTime;
		profile.AddGold(80, true);
		UpsightAdManager.Instance.RecordCustomEvent("resource.gold.gained.gold_subscription.80", null);
		DateTime dateTime = SetupManager.ServerTime.AddDays(1.0);
		profile.HCsubscriptionLastRewardDay = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
		profile.hcSubscriptionActive = true;
		SetupManager.Instance.SaveProfile();
	}

	/// <summary>
	/// Uses two callbacks. The first shows a success popup when the restore finishes. The second
	/// re-applies each restored product. Restored packs give back their cards, noAds and the bought
	/// state of their offer, but not their gold or cash. Null names are skipped, and names that
	/// match no pack change nothing.
	/// </summary>
	public void RestorePurchase()
	{
		InAppManager.Instance.Microtransactions.RestorePurchases((Microtransactions.RestoreResult result) =>
		{
			if (result.success)
			{
				CanvasManager.Instance.CreatePopupCanvas("Popup::Title_28", "Popup::Message_31", "Button::Ok", null, null, false, true, string.Empty, false);
			}
		}, (Microtransactions.RestoredProductHandler productHandler) =>
		{
			List<Lootinfo> cardLoot = new List<Lootinfo>();
			foreach (string restoredProductName in productHandler.restoredProductNames)
			{
				string restoreString = restoredProductName;
				if (restoreString != null)
				{
					if (restoreString == "com.garvanix.nascarrush_welcome_pack")
					{
						profile.noAds = true;
						// These card ids match the ones BuyWelcomeCorutine drops on a normal
						// purchase.
						TuningManager.Instance.DropTuningCardBynameToList(6, true, cardLoot, 0, true);
						TuningManager.Instance.DropTuningCardBynameToList(7, false, cardLoot, 0, true);
						offerWelcome.Hide();
						offerWelcome.alreadyBought = true;
						offerWelcome.Save();
					}
					else if (restoreString == "com.garvanix.nascarrush_ultimate_pack")
					{
						profile.noAds = true;
						// These card ids match the ones BuyUltimateCorutine drops.
						TuningManager.Instance.DropTuningCardBynameToList(36, true, cardLoot, 0, true);
						TuningManager.Instance.DropTuningCardBynameToList(39, false, cardLoot, 0, true);
						TuningManager.Instance.DropTuningCardBynameToList(22, true, cardLoot, 0, true);
						TuningManager.Instance.DropTuningCardBynameToList(23, false, cardLoot, 0, true);
						offerUltimate.Hide();
						offerUltimate.alreadyBought = true;
						offerUltimate.Save();
					}
					else if (restoreString == "com.garvanix.no_ads")
					{
						profile.noAds = true;
					}
				}
			}
		});
	}

	private void Update()
	{
		// TimeSpan.FromTicks(...).Days counts whole days since DateTime.MinValue, so this detects
		// a change of calendar day, not 24 elapsed hours. A gift date of 23:50 followed by a
		// server time of 00:05 gives a difference of 1, which restores 3 gifts.
		if (TimeSpan.FromTicks(SetupManager.ServerTime.Ticks).Days - TimeSpan.FromTicks(profile.GiftDate.Ticks).Days >= 1)
		{
			profile.dailyShopGiftCount = 3;
			// Storing the current time keeps the reset from repeating until the next calendar day.
			profile.GiftDate = SetupManager.ServerTime;
		}

		// Both indicators use the same test: the gift start time has passed and gifts remain
		// today.
		offerNotifier.SetActive(giftNotifTime < SetupManager.ServerTime && profile.dailyShopGiftCount > 0);
		giftNotification.SetActive(giftNotifTime < SetupManager.ServerTime && profile.dailyShopGiftCount > 0);

		VideoFuelLock.SetActive(Profile.Energy.IsFull);
	}

	/// <summary>
	/// Store purchase of the soft-cash doubler. If a soft-cash subscription is active, the new item
	/// starts 30 days after that subscription began; otherwise it starts now. The energy charge
	/// step is halved with integer tick division, so 10 minutes becomes 5. The blocker is cleared
	/// on both outcomes.
	/// </summary>
	public void ScDoubler()
	{
		InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_money_boost", true, (result) =>
		{
			if (result.success)
			{
				profile.noAds = true;
				if (profile.scSubscriptionActive)
				{
					profile.NewSubscriptionItemStart = profile.SCsubscriptionStart.AddDays(30.0);
				}
				else
				{
					profile.NewSubscriptionItemStart = SetupManager.ServerTime;
				}
				profile.newSubscriptionItemActive = true;
				Profile.Energy.SetChargeTime(new TimeSpan(Profile.Energy.ChargeTimeStep.Ticks / 2));
				SetupManager.Instance.SaveProfile();
				UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.softcashpack_5.2", null);
			}
			FloatingNotificationCanvas.Instance.SetBlocker(false);
		});
	}

	/// <summary>
	/// Runs only for an active offer with a non-negative RewardIndex. For single cards, RewardIndex
	/// indexes Pilots or PaintJobs, and the lookup happens before any spend, so a bad index throws
	/// without charging. For packs, RewardIndex is the tier passed to DropTuningFromTier. The offer
	/// is flagged bought here but not saved; BackToMenu saves the Offers array on exit.
	/// </summary>
	private void BuyLimitedOffer(Offer offer)
	{
		BaseTuning baseTuning = null;
		if (offer.RewardIndex >= 0 && offer.IsActive())
		{
			switch (offer._timeLimitedType)
			{
				case TimeLimitedOfferType.DriverCard:
					baseTuning = TuningManager.Pilots[offer.RewardIndex];
					if (profile.SpendGold(offer.Price, true))
					{
						// Drops the card's full Pieces count at once.
						TuningManager.Instance.DropTuningCardByname(baseTuning, baseTuning.Pieces);
						offer.alreadyBought = true;
						SetupManager.Instance.SaveProfile();

						UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_special_offer.driver." + offer.Price, null);
						UpsightAdManager.Instance.RecordCustomEvent("special_offer.limited_offer", null);
					}
					break;
				case TimeLimitedOfferType.PaintjobCard:
					baseTuning = TuningManager.PaintJobs[offer.RewardIndex];
					if (profile.SpendSc(offer.Price, true))
					{
						TuningManager.Instance.DropTuningCardByname(baseTuning, baseTuning.Pieces);
						offer.alreadyBought = true;
						SetupManager.Instance.SaveProfile();

						UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.spent.shop_special_offer.paint_job." + offer.Price, null);
						UpsightAdManager.Instance.RecordCustomEvent("special_offer.limited_offer", null);
					}
					break;
				case TimeLimitedOfferType.DriverCardPack:
					if (profile.SpendGold(offer.Price, true))
					{
						TuningManager.Instance.DropTuningFromTier(eTuningType.Pilot, offer.RewardIndex, 5);
						offer.alreadyBought = true;
						SetupManager.Instance.SaveProfile();

						UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop_special_offer.driver_pack." + offer.Price, null);
						UpsightAdManager.Instance.RecordCustomEvent("special_offer.limited_offer", null);
					}
					break;
				case TimeLimitedOfferType.PaintjobCardPack:
					if (profile.SpendSc(offer.Price, true))
					{
						TuningManager.Instance.DropTuningFromTier(eTuningType.Paint, offer.RewardIndex, 5);
						offer.alreadyBought = true;
						SetupManager.Instance.SaveProfile();

						UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.spent.shop_special_offer.paint_job_pack." + offer.Price, null);
						UpsightAdManager.Instance.RecordCustomEvent("special_offer.limited_offer", null);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Grants the welcome pack contents: two cards gathered into a list, 500 gold and 20000 cash.
	/// It then saves, records events, hides and saves the offer as bought, and shows a crate popup
	/// only when cards were gathered.
	/// </summary>
	public void BuyWelcomeCorutine(Offer offer)
	{
		List<Lootinfo> list = new List<Lootinfo>();
		TuningManager.Instance.DropTuningCardBynameToList(6, true, list, 0, false);
		TuningManager.Instance.DropTuningCardBynameToList(7, false, list, 0, false);
		profile.AddGold(500, true);
		profile.AddSc(20000, true);
		SetupManager.Instance.SaveProfile();

		UpsightAdManager.Instance.RecordCustomEvent("special_offer.welcome_offer", null);
		UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.welcome_offer.2", null);
		UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.shop.welcome_offer.10000", null);
		UpsightAdManager.Instance.RecordCustomEvent("resource.gold.gained.shop.welcome_offer.200", null);

		offer.Hide();
		offer.alreadyBought = true;
		offer.Save();

		// An empty list opens no crate popup.
		if (list.Count > 0)
		{
			CanvasManager.Instance.CreateCratePopupCanvas(list.ToArray(), eCrateType.cardGame);
		}
		FloatingNotificationCanvas.Instance.SetBlocker(false);
	}

	/// <summary>
	/// A store purchase whose success sets noAds and hands off to BuyWelcomeCorutine. The blocker
	/// is cleared here on both outcomes.
	/// </summary>
	private void BuyWelcomeOffer(Offer offer)
	{
		InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_welcome_pack", (Microtransactions.BuyProductResult result) =>
		{
			if (result.success)
			{
				profile.noAds = true;
				BuyWelcomeCorutine(offer);
			}
			FloatingNotificationCanvas.Instance.SetBlocker(false);
		});
	}

	/// <summary>
	/// Grants 3000 gold and 150000 cash directly, with no cards. The offer is then hidden and
	/// marked bought.
	/// </summary>
	private void BuyStarterPack(Offer offer)
	{
		InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_starter_pack", true, (Microtransactions.BuyProductResult result) =>
		{
			if (result.success)
			{
				profile.noAds = true;
				profile.AddGold(3000, true);
				profile.AddSc(150000, true);
				SetupManager.Instance.SaveProfile();

				UpsightAdManager.Instance.RecordCustomEvent("special_offer.starter_pack", null);
				UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.starter_pack", null);
				UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.shop.starter_pack.10000", null);
				UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop.starter_pack.500", null);

				offer.Hide();
				offer.alreadyBought = true;
				offer.Save();
			}
			FloatingNotificationCanvas.Instance.SetBlocker(false);
		});
	}

	/// <summary>
	/// Grants the ultimate pack contents: four cards, 10000 gold, 500000 cash and 500 fragments. It
	/// then follows the same save, event, offer and crate-popup steps as the welcome pack.
	/// </summary>
	public void BuyUltimateCorutine(Offer offer)
	{
		List<Lootinfo> list = new List<Lootinfo>();

		TuningManager.Instance.DropTuningCardBynameToList(36, true, list, 0, false);
		TuningManager.Instance.DropTuningCardBynameToList(39, false, list, 0, false);
		TuningManager.Instance.DropTuningCardBynameToList(22, true, list, 0, false);
		TuningManager.Instance.DropTuningCardBynameToList(23, false, list, 0, false);
		profile.AddGold(10000, true);
		profile.AddSc(500000, true);
		profile.Fragment = (int)profile.Fragment + 500;
		SetupManager.Instance.SaveProfile();

		UpsightAdManager.Instance.RecordCustomEvent("special_offer.ultimate_pack", null);
		UpsightAdManager.Instance.RecordCustomEvent("shop.purchase.ultimate_pack", null);
		UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.shop.ultimate_pack.10000", null);
		UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.shop.ultimate_pack.500", null);

		offer.Hide();
		offer.alreadyBought = true;
		offer.Save();

		if (list.Count > 0)
		{
			CanvasManager.Instance.CreateCratePopupCanvas(list.ToArray(), eCrateType.cardGame);
		}
		FloatingNotificationCanvas.Instance.SetBlocker(false);
	}

	/// <summary>
	/// A store purchase whose success sets noAds and hands off to BuyUltimateCorutine. The blocker
	/// is cleared on both outcomes.
	/// </summary>
	private void BuyUltimatePack(Offer offer)
	{
		InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_ultimate_pack", (Microtransactions.BuyProductResult result) =>
		{
			if (result.success)
			{
				profile.noAds = true;
				BuyUltimateCorutine(offer);
			}
			FloatingNotificationCanvas.Instance.SetBlocker(false);
		});
	}

	/// <summary>
	/// Gives 10 gold for a watched rewarded video while gifts remain today. Each gift pushes the
	/// offer's start time forward. The last gift of the day moves it to the next midnight, and
	/// Update restores the count on the day change. Earlier gifts move it giftTimeInMinutes ahead.
	/// Starting from 3, two gifts each wait 10 minutes and the third waits until midnight.
	/// </summary>
	public void Gift(Offer offer)
	{
		if (profile.dailyShopGiftCount > 0)
		{
			UpsightAdManager.Instance.ShowRewardedVideo("videogift", (bool succes) =>
			{
				if (succes)
				{
					profile.dailyShopGiftCount--;
					if (profile.dailyShopGiftCount == 0)
					{
						offer.SetStartTime(SetupManager.ServerTime.AddDays(1.0).Date);
					}
					else
					{
						offer.SetStartTime(SetupManager.ServerTime.AddMinutes(giftTimeInMinutes));
					}
					offer.Save();
					// Re-reads the stored start ticks after the offer is saved, so the indicators
					// in Update follow whatever value is now stored under that key.
					giftNotifTime = new DateTime(ProtectedPlayerPrefs.GetLong("Gift_Start", SetupManager.ServerTime.Ticks));

					profile.AddGold(10, true);
					SetupManager.Instance.SaveProfile();

					UpsightAdManager.Instance.RecordCustomEvent("ads.watched.shop.gold", null);
					UpsightAdManager.Instance.RecordCustomEvent("resource.gold.gained.shop.gift_ad.10", null);

				}
			});
		}
		else
		{
			// With no gifts left today, this shows an information popup instead of the video.
			CanvasManager.Instance.CreatePopupCanvas("Popup::Title_19", "Popup::Message_19", "Button::Ok", null, null, false, true, string.Empty, false);
		}
	}
}
