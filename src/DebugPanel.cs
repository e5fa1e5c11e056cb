/*
 * Collects debug actions, each wired to a button on the panel. Most change the player profile,
 * tuning data, crates, objectives or achievements directly, then save the profile and describe the
 * result in the info text. Race-only actions check GameMode.Instance first. The static god_mode
 * flag persists beyond this panel and is toggled here.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System;

public class DebugPanel : MonoBehaviour
{
    /// <summary>
    /// Static, so its value outlives any one panel instance.
    /// </summary>
    public static bool god_mode = false;

    public Text info;

    public void Close()
    {
        CanvasManager.Instance.DestroyDebugPanel();
    }

    public void ShowAchievement()
    {
        Social.ShowAchievementsUI();
    }

    public void DailyRewardTimerReset()
    {
        // Moves the last reward time to five seconds before server time.
        Profile.Instance.lastDailyReward = SetupManager.ServerTime.AddSeconds(-5);
        SetupManager.Instance.SaveProfile();

        info.text = "Daily reward timer reset, you can redeem todays reward.";
    }

    public void DailyRewardCalendarReset()
    {
        Profile.Instance.lastDailyReward = SetupManager.ServerTime.AddSeconds(-5);
        // Day index 0 is reported to the user as day 1.
        Profile.Instance.currentDailyRewardDay = 0;
        SetupManager.Instance.SaveProfile();

        info.text = "Daily reward Calendar reset to day 1.";
    }

    public void DailyRewardIncreaseDate()
    {
        Profile.Instance.lastDailyReward = SetupManager.ServerTime.AddSeconds(-5);
        SetupManager.Instance.SaveProfile();

        info.text = "Daily reward fast forwarded to next day. (day " + Profile.Instance.currentDailyRewardDay + ")";
    }

    private static System.Action<bool> aed;

    public void GiveCoins()
    {
        Profile.Instance.AddSc(100000, true);
        SetupManager.Instance.SaveProfile();

        // Reports the new total balance, not the amount added.
        info.text = "you got " + Profile.Instance.CurrentSc + " coins.";
    }

    public void GiveChipsTicket()
    {
        Profile.Instance.chips += 5;
        SetupManager.Instance.SaveProfile();
    }

    public void SCSubscribe()
    {
        Profile.Instance.SCsubscriptionStart = SetupManager.ServerTime;
    }

    public void GiveEnergy()
    {
        Profile.Energy.Increse(50);
        SetupManager.Instance.SaveProfile();
    }

    public void UnlockAllDriver(bool unlock)
    {
        // Passes each pilot's full Pieces count when unlocking, or 0 when locking.
        for (int i = 0; i < TuningManager.Pilots.Count; i++)
        {
            if (unlock)
            {
                TuningManager.Instance.DropTuningCardByname(TuningManager.Pilots[i], TuningManager.Pilots[i].Pieces);
            }
            else
            {
                TuningManager.Instance.DropTuningCardByname(TuningManager.Pilots[i], 0);
            }
        }
    }

    public void UnlockAllPaintjob(bool unlock)
    {
        // Same pattern as UnlockAllDriver, applied to paint jobs.
        for (int i = 0; i < TuningManager.PaintJobs.Count; i++)
        {
            if (unlock)
            {
                TuningManager.Instance.DropTuningCardByname(TuningManager.PaintJobs[i], TuningManager.PaintJobs[i].Pieces);
            }
            else
            {
                TuningManager.Instance.DropTuningCardByname(TuningManager.PaintJobs[i], 0);
            }
        }
    }

    public void GiveMonsterTicket()
    {
        Profile.Instance.monsterTickets += 100;
        SetupManager.Instance.SaveProfile();
    }

    public void GiveFregmant()
    {
        Profile.Instance.Fragment += 1000;
        SetupManager.Instance.SaveProfile();
    }

    public void GiveGold()
    {
        Profile.Instance.AddGold(1000, true);
        SetupManager.Instance.SaveProfile();

        info.text = "You got " + Profile.Instance.CurrentGold + " gold.";
    }

    public void ResetCoins()
    {
        // Spends the whole current balance, so a successful spend leaves 0.
        Profile.Instance.SpendSc(Profile.Instance.CurrentSc, true);
        SetupManager.Instance.SaveProfile();

        info.text = "Coins reset to 0.";
    }

    public void ResetGold()
    {
        // Same as ResetCoins, for gold.
        Profile.Instance.SpendGold(Profile.Instance.CurrentGold, true);
        SetupManager.Instance.SaveProfile();

        info.text = "Gold reset to 0.";
    }

    public void CarStatSetFuel(float fuel)
    {
        // Only works during a race, since it acts on the active game mode's tuning.
        if (GameMode.Instance == null)
        {
            info.text = "you are not in a race!";
            return;
        }

        // The slider value is scaled by 10000. The message assumes 1 means full and any other
        // value means empty.
        GameMode.Instance.tuning.Refuel(fuel * 10000);
        SetupManager.Instance.SaveProfile();

        info.text = "Cars tank " + (fuel == 1 ? "full" : "empty") + ".";
    }

    public void CarStatSetDamage(float damage)
    {
        if (GameMode.Instance == null)
        {
            info.text = "you are not in a race!";
            return;
        }

        // Multiplied by -100, so 1 applies -100 damage, which the message reports as full health.
        GameMode.Instance.tuning.ApplyDamage(damage * (-100));
        SetupManager.Instance.SaveProfile();

        info.text = "Cars is " + (damage == 1 ? "at full health" : "dead") + ".";
    }

    public void CarStatSetTires(float tires)
    {
        if (GameMode.Instance == null)
        {
            info.text = "you are not in a race!";
            return;
        }

        // Scaled by 10000 like fuel; 1 is reported as fixed, anything else as blown.
        GameMode.Instance.tuning.RepairTire(tires * 10000);
        SetupManager.Instance.SaveProfile();

        info.text = "Cars tires " + (tires == 1 ? "fixed" : "blowed") + ".";
    }

    public void CrateSetTimersToSeconds(float seconds)
    {
        Debug.Log("TODO: this feature need implementation!");

        SetupManager.Instance.SaveProfile();

        info.text = "Crate will open in " + seconds + " seconds";
    }

    public void CompleteMission(int mission)
    {
        Debug.Log("TODO: this feature need implementation!");

        SetupManager.Instance.SaveProfile();

        info.text = "Mission " + mission + " complete.";
    }

    public void CloudSaveReset()
    {
        Debug.Log("TODO: this feature need implementation!");

        SetupManager.Instance.SaveProfile();

        info.text = "Cloud Save Reset.";
    }

    public void ResetAchievements()
    {
        info.text = "Reset profile to reset achi.";
    }

    public void ResetProfile()
    {
    }

    public void ResetInapp()
    {
        string resettedItem = string.Empty;

        // Requests data for every configured product, then consumes each returned product in turn.
        InAppManager.Instance.Microtransactions.RequestProductData(InAppManager.Instance.products, (results) =>
        {
            int i = 0;
            foreach (var product in results.result)
            {
                // Copied per iteration so each consume callback keeps the index it was started
                // with, not the final value of i.
                int index = i;
                InAppManager.Instance.Microtransactions.ConsumeProduct(product.ProductId, (result) =>
                {
                    if (result.success)
                    {
                        // Holds the ID of the most recent successful consume, which the final
                        // popup displays.
                        resettedItem = product.ProductId;

                        // index is this product's own position, whenever its callback runs.
                        if (index == results.result.Count - 1)
                        {
                            CanvasManager.Instance.CreatePopupCanvas("Reset INAPP", resettedItem, "OK", () =>
                             {
                                 CanvasManager.Instance.DestroyPopupCanvas();
                             }, () =>
                             {
                                 CanvasManager.Instance.DestroyPopupCanvas();
                             }, false, false, string.Empty, false);
                        }
                    }
                });
                i++;
            }
        });
    }

    public void ChangePlayerCar(int index)
    {
        // Changing the car is refused during a race.
        if (GameMode.Instance == null)
        {
            Profile.Instance.SetSelectedCar(index);
        }
        else
        {
            info.text = "You are in a race!";
        }
    }

    public void AddLowCrate()
    {
        // Marks the crate as filled and restarts its clock at server time with a zero timer; the
        // two crates below follow the same pattern.
        TuningManager.Instance.lowCrate.crateEmpty = false;
        TuningManager.Instance.lowCrate.startTime = SetupManager.ServerTime.Ticks;
        TuningManager.Instance.lowCrate.Timer = new TimeSpan(0);
    }

    public void AddMediumCrate()
    {
        TuningManager.Instance.mediumCrate.crateEmpty = false;
        TuningManager.Instance.mediumCrate.startTime = SetupManager.ServerTime.Ticks;
        TuningManager.Instance.mediumCrate.Timer = new TimeSpan(0);
    }

    public void AddHeavyCrate()
    {
        TuningManager.Instance.heavyCrate.crateEmpty = false;
        TuningManager.Instance.heavyCrate.startTime = SetupManager.ServerTime.Ticks;
        TuningManager.Instance.heavyCrate.Timer = new TimeSpan(0);
    }

    public void openIAPScene()
    {
        // Loads the named scene and then hides the canvas manager's UI.
        SceneManager.LoadScene("Facebook");
        CanvasManager.Instance.gameObject.SetActive(false);
    }

    public void SetLiveForever()
    {
        // XOR with true flips the flag on each call.
        god_mode = god_mode ^ true;
        info.text = "Immortality set " + (god_mode ? "on" : "off");
    }

    public void ShowMusicCanvas(bool show)
    {
        MusicManager.Instance.ShowCanvas(show);
    }

    public void RewardVideoTest()
    {
        Logger.Log("Upsight rewarded video test");
        UpsightAdManager.Instance.ShowRewardedVideo("test", succes =>
         {
             if (succes)
                 Debug.Log("Upsight rewarded video ok");
             else
                 Debug.Log("Upsight rewarded video dismissed");
         });
    }

    public void InterstitialTest()
    {
        Logger.Log("Upsight interstitial test");
        UpsightAdManager.Instance.ShowInterstitial();
    }

    public void TestTutorial()
    {
        Profile.Instance.ResetTutorialDebug();
        info.text = "Tutorial reset";
    }

    public void CompleteTutoriall()
    {
        Profile.Instance.CompleteTutorial();
        info.text = "Tutorial completed";
    }

    public void ToggleFPS()
    {
        SetupManager.Instance.ToggleFPS();
    }

    public void Complete66Missions(int count)
    {
        // Integer division: 66 gives 22 rounds of three drops each (66 in all), and 4 gives one
        // round of 3.
        for (int i = 0; i < count / 3; i++)
        {
            LootTable.TestDrop(eCrateType.small);
            LootTable.TestDrop(eCrateType.medium);
            LootTable.TestDrop(eCrateType.large);
        }
    }

    public void OpenSmallCrate(int count)
    {
        for (int i = 0; i < count; i++)
        {
            LootTable.TestDrop(eCrateType.small);
        }
    }

    public void OpenMediumCrate(int count)
    {
        for (int i = 0; i < count; i++)
        {
            LootTable.TestDrop(eCrateType.medium);
        }
    }

    public void OpenLargeCrate(int count)
    {
        for (int i = 0; i < count; i++)
        {
            LootTable.TestDrop(eCrateType.large);
        }
    }

    public void AddAllAchievements()
    {
        // Sets every achievement's steps to its maximum.
        foreach (Achievement achievement in SocialManager.Instance.achievements)
        {
            achievement.actualSteps = achievement.maxSteps;
        }
    }

    public void SetFame()
    {
        // Forces the last digit to 9: 123 loses its remainder 3 to become 120, then becomes 129.
        int rem = Profile.Instance.completedMissions % 10;
        Profile.Instance.completedMissions -= rem;
        Profile.Instance.completedMissions += 9;
    }

    public void CompleteActivities()
    {
        Objectives objectives = Objectives.Instance;
        // Adds the remaining amount, so each mission's progress reaches exactly its target.
        objectives.dailyMission1.UpdateProgress(objectives.dailyMission1.target - objectives.dailyMission1.progress);
        objectives.dailyMission2.UpdateProgress(objectives.dailyMission2.target - objectives.dailyMission2.progress);
        objectives.dailyMission3.UpdateProgress(objectives.dailyMission3.target - objectives.dailyMission3.progress);
    }
}
