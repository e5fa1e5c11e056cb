/*
 * Runs a trailer that earns soft cash over time. The amount fills linearly from empty to the
 * trailer's capacity over timeToBeFull seconds since the last emptying. The level and the emptying
 * time live in the Profile: SetVendingTrailer loads them, derives the capacity and refreshes the
 * labels, and Update recomputes the held amount each frame from server time. Claim pays out the
 * held amount and resets the emptying time. Upgrade spends the level's cost, raises the level and
 * shifts the emptying time so the held amount carries over to the larger capacity.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class VendingTrailer : MonoBehaviour
{
    private int trailerMaxLevel = 10;
    /// <summary>
    /// The current vending trailer level.
    /// </summary>
    private int trailerLevel;
    [SerializeField]
    private int[] LevelCosts;
    private int trailerLevelUpgradeCostIncrement = 10000;
    //vending trailer current capacity without increments.
    private int trailerHoldingCapacityCurrent;
    private int trailerHoldingCapacityStarting = 500;
    private int trailerHoldingCapacityIncrement = 200;

    //vending machine softcash for collection.
    private int trailerHoldingSC;
    private DateTime timeOfEmptying;
    private TimeSpan span;


    /// <summary>
    /// to change trailer texts
    /// </summary>
    public Text trailerStatsText;
    public Text trailerHoldingSCText;
    public Text trailerHoldingSCOnBUttonText;
    public Button claimButton;
    public Text upgradeCostText;
    public Button upgradeButton;
    public Text currentProfitText;
    public Text nextProfitText;
    public GameObject[] upgradeThings;

    //blister bounty check flag
    bool checkblister;

    // Use this for initialization
    void Start()
    {
        SetVendingTrailer();
        Vendor3d.Instance.PlayAnimations(trailerLevel, true);
        if (!Profile.Instance.tutorials[13])
        {
            ShowTutorial();
            Profile.Instance.tutorials[13] = true;
            SetupManager.Instance.SaveProfile();
        }
    }

    private bool canCalculate = true;
    private float timeToBeFull = 7200;
    // Update is called once per frame
    void Update()
    {
        if (canCalculate)
        {
            CalculateHolding();
        }

    }
    /// <summary>
    /// Sets the vending trailer with base variables like trailerLevel and trailer holding capacity.
    /// </summary>
    private void SetVendingTrailer(bool recalculate = false)
    {
        timeOfEmptying = Profile.Instance.trailerTimeOfEmptying;
        trailerLevel = Profile.Instance.trailerLevel;
        // Capacity is 500 at level 1 and grows by 200 per level, so level 3 holds 500 + 200 * 2 =
        // 900. The level must be at least 1.
        trailerHoldingCapacityCurrent = trailerHoldingCapacityStarting + trailerHoldingCapacityIncrement * (trailerLevel - 1);

        if (recalculate)
        {
            // Moves the emptying time back so the new capacity shows about the same amount. For
            // example, 450 held against a new capacity of 700 gives 451/700 ≈ 0.644, times 7200 ≈
            // 4638 seconds back, and Lerp then yields 450.9, cut to 450. Without the +1 the cut
            // would give 449.
            float holding = Mathf.InverseLerp(0, trailerHoldingCapacityCurrent, (trailerHoldingSC + 1));
            holding *= timeToBeFull;
            // Seconds are cut to a whole number before scaling by 10,000,000 ticks per second.
            long ticks = (long)holding * 10000000;
            timeOfEmptying = Profile.Instance.trailerTimeOfEmptying = new DateTime(SetupManager.ServerTime.Subtract(new TimeSpan(ticks)).Ticks);
        }
        CalculateHolding();


        // LevelCosts is read at level - 1 even at the top level, so it needs an entry for every
        // level up to trailerMaxLevel.
        upgradeCostText.text = LevelCosts[trailerLevel - 1].ToString("N0");
        trailerStatsText.text = trailerLevel.ToString();
        currentProfitText.text = trailerHoldingCapacityCurrent.ToString("N0") + "/ 2h";
        nextProfitText.text = (trailerHoldingCapacityCurrent + trailerHoldingCapacityIncrement).ToString("N0") + "/ 2h";
        if (trailerLevel >= trailerMaxLevel)
        {
            DisableUpgrade();
        }
    }

    private void DisableUpgrade()
    {
        for (int i = 0; i < upgradeThings.Length; i++)
        {
            upgradeThings[i].SetActive(false);
        }
        nextProfitText.text = "Max level";
    }

    private void CalculateHolding()
    {
        span = new TimeSpan(SetupManager.ServerTime.Subtract(timeOfEmptying).Ticks);

        // Lerp clamps its fraction to 0..1, so the amount stops at capacity after 7200 seconds. At
        // level 1, 3600 seconds gives 500 * 0.5 = 250.
        trailerHoldingSC = (int)Mathf.Lerp(0, trailerHoldingCapacityCurrent, (float)span.TotalSeconds / timeToBeFull);

        trailerHoldingSCText.text = (trailerHoldingSC).ToString("N0");
    }

    public void Claim()
    {
        // An empty trailer claims nothing and keeps its emptying time.
        if (trailerHoldingSC > 0)
        {
            SoundManager.Play(SfxArrayEnum.Button_01_Cash, -1);

            Profile.Instance.AddSc(trailerHoldingSC, true);
            checkblister = true;
            FloatingNotificationCanvas.Instance.ShowSoftcashAnim(0, claimButton.transform.Find("icon").transform.position, CanvasManager.Instance.headerCanvas.ScImage.transform.position, 4);
            UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.vending_trailer." + trailerHoldingSC, null);
            UpsightAdManager.Instance.RecordCustomEvent("engage.get_trailer_income.level_" + Profile.Instance.trailerLevel + ".profit_" + trailerHoldingSC, null);
            trailerHoldingSC = 0;

            // The new emptying time is stored in the Profile before SetVendingTrailer, which reads
            // it back and recalculates from zero.
            Profile.Instance.trailerTimeOfEmptying = SetupManager.ServerTime;
            SetupManager.Instance.SaveProfile();
            SetVendingTrailer();
        }
    }

    public void Upgrade()
    {
        if (Profile.Instance.SpendSc(LevelCosts[trailerLevel - 1], true))
        {
            // Pauses the per-frame recalculation while the level and the emptying time are being
            // rewritten.
            canCalculate = false;
            // The Profile level is raised first because SetVendingTrailer(true) reads it back to
            // compute the new capacity and the shifted emptying time.
            Profile.Instance.trailerLevel++;
            SetVendingTrailer(true);
            SetupManager.Instance.SaveProfile();
            Vendor3d.Instance.PlayAnimations(trailerLevel, false);
            canCalculate = true;
            UpsightAdManager.Instance.RecordCustomEvent("progress.vending_trailer.vending_trailer.upgraded." + Profile.Instance.trailerLevel, null);
            UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.spent.vending_trailer_upgrade." + trailerLevelUpgradeCostIncrement * (trailerLevel - 1), null);
        }
    }

    public void BackToMain()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }
        MainMenuCanvas.menuMode = mainMenuState.main;
        CanvasManager.Instance.CreateMainMenuCanvas();
        CanvasManager.Instance.DestroyVendingTrailerCanvas();
        if (checkblister)
        {
            Profile.Instance.CheckBlisterForSC();
        }



    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMain);
        CanvasManager.Instance.EnableVendor3d(true);
        Vendor3d.Instance.PlayAnimations(trailerLevel, true);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMain);
        CanvasManager.Instance.EnableVendor3d(false);
    }

    //this is  for option to see if holding is full since there is not other way to check it apart from checking time.
    public bool CalculateIfFull()
    {
        // Reloads the level and emptying time from the Profile and recomputes the held amount
        // before comparing it with capacity.
        SetVendingTrailer(false);
        return trailerHoldingSC >= trailerHoldingCapacityCurrent;
    }
}
