/*
 * Drives one shop offer card whose state persists in protected player prefs, under keys prefixed
 * with offerName. Start picks the name, then Load restores the saved values, and the two Init
 * methods set visibility and contents. Mission-count and card-count offers hide once bought or
 * once their counter is reached. Time-limited offers draw a random card or pack and count down to
 * the end day; when that day arrives, Update draws a new reward and moves the window forward.
 * Offers with no end rule show a gift countdown instead. Saving does nothing until Load has run,
 * so inspector defaults cannot overwrite stored values.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;

public class Offer : MonoBehaviour
{
    [Header("GUI")]
    [SerializeField] Text timer;

    [Header("Setup offer")]
    [SerializeField, Space(8)] string offerName;
    [SerializeField] int limitCounter;
    [SerializeField] int price;
    [SerializeField] OffersEndType endLimit;
    [SerializeField] AlbumItem Card;
    [SerializeField] GameObject Pack;
    [SerializeField] GameObject PackDriver;
    [SerializeField] GameObject PackCar;
    [SerializeField] GameObject Info;
    [SerializeField] Text TierText;
    [SerializeField] Text PriceText;
    [SerializeField] GameObject Lock;
    [SerializeField] OfferTypes offerType;
    /// <summary>
    /// These fields are not serialized; their values come only from Load or from reward generation.
    /// </summary>
    TimeLimitedOfferType timeLimitedType;
    DateTime OfferStart;
    DateTime OfferEnd;
    public bool alreadyBought;
    bool loaded; // Start has not run on an offer whose shop page was never shown
    int rewardIndex = -1; //random index someonoe get gift

    public int Price=> price;
    public OfferTypes _offerType=> offerType;
    public TimeLimitedOfferType _timeLimitedType=> timeLimitedType;

    public int RewardIndex => rewardIndex;

    private void Start()
    {
        // An empty name marks this card as a time-limited slot, stored under TimeLimitedOffer0 to
        // TimeLimitedOffer2.
        if (offerName == string.Empty)
        {
            List<int> freeSlots = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                offerName = "TimeLimitedOffer" + i;
                // This overwrites alreadyBought for every slot checked; a never-saved slot is not
                // bought. Load reads it again for the chosen slot.
                alreadyBought = Protection.ProtectedPlayerPrefs.GetBool(offerName + "_alreadyBought", false);
                if (!alreadyBought)
                {
                    freeSlots.Add(i);
                }
            }

            // If slot 1 is bought, freeSlots holds 0 and 2, and one of them is picked at random.
            if (freeSlots.Count > 0)
            {
                int slot = freeSlots[UnityEngine.Random.Range(0, freeSlots.Count)];
                offerName = "TimeLimitedOffer" + slot;
            }
            else
            {
                // Even here, Load and the Init calls still run, with offerName left at the last
                // slot checked, TimeLimitedOffer2.
                CanvasManager.Instance.DestroyPopupCanvas();
            }
        }
        // Load must come first, because both Init methods read endLimit, limitCounter, rewardIndex
        // and timeLimitedType as restored there.
        Load();
        InitNonTimeLimitedOffers();
        InitTimeLimitedOffers();
    }

    private void InitNonTimeLimitedOffers()
    {
        // With a limit of 10 and 7 completed missions, the timer shows 3 remaining. Time-limited
        // offers and offers with no end rule pass through here unchanged, and the timer text is
        // optional.
        switch (endLimit)
        {
            case OffersEndType.FameLimit:
                if (alreadyBought || Profile.Instance.completedMissions >= limitCounter) gameObject.SetActive(false);
                else
                if (Profile.Instance.completedMissions < limitCounter && timer) timer.text = string.Format(Localization.GetString("Offer::Expires.missions"), limitCounter - Profile.Instance.completedMissions);
                break;
            case OffersEndType.CardLimit:
                int CardCount = TuningManager.Instance.UnlockedCardCount();
                if (alreadyBought || CardCount >= limitCounter) gameObject.SetActive(false);
                else
                if (CardCount < limitCounter && timer) timer.text = string.Format(Localization.GetString("Offer::Expires.cards"), limitCounter - CardCount);
                break;
        }
    }

    private void InitTimeLimitedOffers()
    {
        var SC = CanvasManager.Instance.SC;
        var HC = CanvasManager.Instance.HC;
        // For single cards, the reward is taken from Pilots or PaintJobs at rewardIndex; for
        // packs, rewardIndex is shown as the tier. Driver items use the HC currency sprite and
        // paintjob items use SC. Any other type leaves the layout untouched.
        switch (timeLimitedType)
        {
            case TimeLimitedOfferType.DriverCard:
                Card.Tuning = TuningManager.Pilots[rewardIndex];
                Card.gameObject.SetActive(true);
                Pack.SetActive(false);
                Info.GetComponentInChildren<Text>().text = "ONE FULL CARD";
                PriceText.text = price.ToString("N0");
                PriceText.GetComponentInChildren<Image>().sprite = HC;
                Card.UpdateItem();
                break;

            case TimeLimitedOfferType.PaintjobCard:
                Card.Tuning = TuningManager.PaintJobs[rewardIndex];
                Card.gameObject.SetActive(true);
                Pack.SetActive(false);
                Info.GetComponentInChildren<Text>().text = "ONE FULL CARD";
                PriceText.text = price.ToString("N0");
                PriceText.GetComponentInChildren<Image>().sprite = SC;
                Card.UpdateItem();
                break;

            case TimeLimitedOfferType.DriverCardPack:
                Card.gameObject.SetActive(false);
                Pack.SetActive(true);
                PackDriver.SetActive(true);
                PackCar.SetActive(false);
                TierText.text = rewardIndex.ToString();
                Info.GetComponentInChildren<Text>().text = "5 PIECES OF RANDOM CARDS";
                PriceText.text = price.ToString("N0");
                PriceText.GetComponentInChildren<Image>().sprite = HC;
                break;

            case TimeLimitedOfferType.PaintjobCardPack:
                Card.gameObject.SetActive(false);
                Pack.SetActive(true);
                PackDriver.SetActive(false);
                PackCar.SetActive(true);
                Info.GetComponentInChildren<Text>().text = "5 PIECES OF RANDOM CARDS";
                TierText.text = rewardIndex.ToString();
                PriceText.text = price.ToString("N0");
                PriceText.GetComponentInChildren<Image>().sprite = SC;
                break;
        }
    }

    public void Save()
    {
        // The "_End" key holds ticks for time-limited offers but a counter for mission and card
        // limits, so its meaning depends on endLimit. rewardIndex is saved only for time-limited
        // offers, and offers with no end rule store no "_End" at all.
        if (!loaded) return;
        Protection.ProtectedPlayerPrefs.SetValue(offerName + "_LimitType", (int)endLimit);
        Protection.ProtectedPlayerPrefs.SetValue(offerName + "_Price", price);
        Protection.ProtectedPlayerPrefs.SetValue(offerName + "_Start", OfferStart.Ticks);
        Protection.ProtectedPlayerPrefs.SetValue(offerName + "_alreadyBought", alreadyBought);
        Protection.ProtectedPlayerPrefs.SetValue(offerName + "_timeLimitType", (int)timeLimitedType);
        switch (endLimit)
        {
            case OffersEndType.TimeLimit:
                Protection.ProtectedPlayerPrefs.SetValue(offerName + "_End", OfferEnd.Ticks);
                Protection.ProtectedPlayerPrefs.SetValue(offerName + "_rewardIndex", rewardIndex);
                break;
            case OffersEndType.FameLimit:
            case OffersEndType.CardLimit:
                Protection.ProtectedPlayerPrefs.SetValue(offerName + "_End", limitCounter);
                break;
        }
    }
    public void Load()
    {
        loaded = true;
        // endLimit is restored first because it decides how "_End" is read. A never-saved offer
        // keeps its inspector price and starts now.
        endLimit = (OffersEndType)Protection.ProtectedPlayerPrefs.GetInt(offerName + "_LimitType", (int)endLimit);
        price = Protection.ProtectedPlayerPrefs.GetInt(offerName + "_Price", price);
        OfferStart = new DateTime(Protection.ProtectedPlayerPrefs.GetLong(offerName + "_Start", SetupManager.ServerTime.Ticks));
        alreadyBought = Protection.ProtectedPlayerPrefs.GetBool(offerName + "_alreadyBought", alreadyBought);
        timeLimitedType = (TimeLimitedOfferType)Protection.ProtectedPlayerPrefs.GetInt(offerName + "_timeLimitType", (int)timeLimitedType);
        switch (endLimit)
        {
            case OffersEndType.TimeLimit:
                // A never-saved time-limited offer ends limitCounter hours after the current
                // server time, so a value of 72 gives a first window of three days.
                DateTime endTime = SetupManager.ServerTime.AddHours(limitCounter);
                OfferEnd = new DateTime(Protection.ProtectedPlayerPrefs.GetLong(offerName + "_End", endTime.Ticks));
                rewardIndex = Protection.ProtectedPlayerPrefs.GetInt(offerName + "_rewardIndex", -1);
                // -1 means no reward was stored. Generation also clears alreadyBought and saves,
                // which works here because loaded is already true.
                if (rewardIndex == -1)
                {
                    GenerateTimeLimitedOfferReward();
                }
                break;
            case OffersEndType.FameLimit:
            case OffersEndType.CardLimit:
                limitCounter = Protection.ProtectedPlayerPrefs.GetInt(offerName + "_End", limitCounter); ;
                break;
        }
    }

    public void SetStartTime(DateTime startTime)
    {
        OfferStart = startTime;
    }

    public bool OfferStarted()
    {
        // Returns true only when server time is strictly later than the start.
        if (SetupManager.ServerTime > OfferStart)
            return true;
        return false;
    }

    public void Update()
    {
        switch (endLimit)
        {
            case OffersEndType.TimeLimit:
                // Only whole day numbers are compared, so an end at 15:00 on some day already
                // counts as reached from that day's midnight. Each pass advances the window by one
                // 72-hour step and draws a new reward, so an end long past catches up one step per
                // frame.
                if (TimeSpan.FromTicks(OfferEnd.Ticks).Days - TimeSpan.FromTicks(SetupManager.ServerTime.Ticks).Days <= 0)
                {
                    GenerateTimeLimitedOfferReward();
                    SetTimeLimitedOfferTimer();
                   
                    InitTimeLimitedOffers();

                }
                // The countdown runs to the start of the end's calendar day, not to the exact end
                // time: at 18:00 the day before, 6 hours remain.
                int endDay = TimeSpan.FromTicks(OfferEnd.Ticks).Days;
                TimeSpan TimeLeft = TimeSpan.FromDays(endDay) - TimeSpan.FromTicks(SetupManager.ServerTime.Ticks);
                if (alreadyBought)
                {
                    timer.text = string.Format("Time until next offer: {0}d {1}h {2}m {3}s", TimeLeft.Days, TimeLeft.Hours, TimeLeft.Minutes, TimeLeft.Seconds);
                    PriceText.gameObject.SetActive(false);
                    Lock.SetActive(true);
                    Info.SetActive(false);
                }               
                else 
                {                                          
                    timer.text = string.Format("Offer expires in {0}d {1}h {2}m {3}s", TimeLeft.Days, TimeLeft.Hours, TimeLeft.Minutes, TimeLeft.Seconds);
                    PriceText.gameObject.SetActive(true);
                    Lock.SetActive(false);
                    Info.SetActive(true);
                }               
                break;
            // Only the hours, minutes and seconds of the remaining span are printed. Once the
            // start has passed and no gift is left, the timer text stays as it was.
            case OffersEndType.None:               
                TimeSpan StartTimeLeft = TimeSpan.FromTicks(OfferStart.Ticks) - TimeSpan.FromTicks(SetupManager.ServerTime.Ticks);
                if (OfferStart > SetupManager.ServerTime)
                {
                    timer.text = string.Format("Time until next gift: {0}h {1}m {2}s", StartTimeLeft.Hours, StartTimeLeft.Minutes, StartTimeLeft.Seconds);
                }
                else if (Profile.Instance.dailyShopGiftCount > 0)
                {
                    timer.text = "Gift is ready";
                }
                break;              
        }
    }

    public bool IsActive()
    {
        return !alreadyBought;
    }

    public bool NeedFullCard()
    {
        bool needCard = true;
        // Reads each slot's stored type and skips this offer's own slot; a missing key falls back
        // to this offer's type. If any other slot already holds DriverCard or PaintjobCard, a full
        // card is no longer required.
        for(int i= 0; i < 3; i++)
        {
            var slotType = (TimeLimitedOfferType)Protection.ProtectedPlayerPrefs.GetInt("TimeLimitedOffer" + i + "_timeLimitType", (int)timeLimitedType);
            if (offerName != "TimeLimitedOffer" + i)
                if (slotType == TimeLimitedOfferType.DriverCard || slotType == TimeLimitedOfferType.PaintjobCard)
                    needCard = false;
        }
        return needCard;
    }

    public void GenerateTimeLimitedOfferReward()
    {

        alreadyBought = false;
        // Random.Range with int bounds excludes the upper bound, so this draws enum values 1 or 2
        // when a full card is needed and 1 to 4 otherwise.
        if(NeedFullCard())       
            timeLimitedType = (TimeLimitedOfferType)UnityEngine.Random.Range(1, 3);              
        else
            timeLimitedType = (TimeLimitedOfferType)UnityEngine.Random.Range(1, 5);

        switch (timeLimitedType)
        {
            case TimeLimitedOfferType.DriverCard:
                rewardIndex = UnityEngine.Random.Range(0, TuningManager.Pilots.Count);//1
                price = TuningManager.Pilots[rewardIndex].Price;
                break;
            case TimeLimitedOfferType.PaintjobCard:
                rewardIndex =UnityEngine.Random.Range(0, TuningManager.PaintJobs.Count);//2             
                price = TuningManager.PaintJobs[rewardIndex].Price;
                break;
            case TimeLimitedOfferType.DriverCardPack:
                // For packs, rewardIndex is a 1-based tier: with three prices it is 1 to 3 and
                // reads prices[tier - 1]. The price is the ceiling halved by integer division, so
                // 99.5 becomes 100 and then 50, while 101 gives 50.
                rewardIndex = UnityEngine.Random.Range(0, TuningManager.Instance.DriversPackPrices.Count) + 1; //3
                price = Mathf.CeilToInt(TuningManager.Instance.DriversPackPrices[rewardIndex - 1]) / 2;
                break;
            case TimeLimitedOfferType.PaintjobCardPack:
                rewardIndex = UnityEngine.Random.Range(0, TuningManager.Instance.PaintPackPrices.Count) + 1; //4
                price = Mathf.CeilToInt(TuningManager.Instance.PaintPackPrices[rewardIndex - 1]) / 2;

                break;
        }
        Save();
    }

    public void SetTimeLimitedOfferTimer()
    {
        // The new window starts where the old one ended and always lasts 72 hours, whatever
        // limitCounter holds.
        OfferStart = OfferEnd;
        OfferEnd = OfferEnd.AddHours(72);
        Save();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
