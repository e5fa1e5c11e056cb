/*
 * Runs a countdown popup before an event starts, and the player may buy booster packs while it
 * runs. Init clears boosters, fills the price labels and sizes the progress bar from the timer.
 * Update then counts down, and at zero it calls StartEvent, which spends a ticket, saves the
 * profile and removes the popup. Each paid AddPack raises the shared price tier held in purchases,
 * so later packs cost more.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class EventBoosterCanvas : MonoBehaviour {
    public Text[] buttontexts;
    public Image[] icons;
    public Sprite HC_icon;
    public Sprite SC_icon;

    /// <summary>
    /// Price tier from 1 to 4, shared by all packs. Above 4, no case in SetButtons or AddPack
    /// matches, so labels stay as they were and further buys do nothing.
    /// </summary>
    private int purchases = 1;
    public Text GoText;
    [SerializeField]
    private ProgressBar progressbar;
    /// <summary>
    /// Starts at 6 seconds. Init copies this value into the progress bar maximum, so the bar is
    /// full when the countdown begins.
    /// </summary>
    private float timer = 6;
    public void Close()
    {
    }

    public void Init()
    {
        Tuning.ResetBoosters();
        SetButtons();
        progressbar.MaxValue = timer;
        CanvasManager.Instance.DestroyHeaderCanvas();
    }
    private void SetButtons()
    {
        // Every button gets the same price and icon, since both depend only on the tier and not on
        // the pack.
        for (int i = 0; i < buttontexts.Length; i++)
        {
            switch (purchases)
            {
                case 1:
                    buttontexts[i].text = "2,000";
                    icons[i].sprite = SC_icon;
                    break;
                case 2:
                    buttontexts[i].text = "5,000";
                    icons[i].sprite = SC_icon;
                    break;
                case 3:
                    buttontexts[i].text = "10";
                    icons[i].sprite = HC_icon;
                    break;
                case 4:
                    buttontexts[i].text = "30";
                    icons[i].sprite = HC_icon;
                    break;
                default:
                    break;
            }
        }
    }

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(DoNothing);
    }
    void OnDisable()
    {

        // Both handlers use the same method group on the same instance, so the delegates compare
        // equal and Remove finds the one added in OnEnable.
        CanvasManager.Instance.escapeDelegates.Remove(DoNothing);
    }

    void DoNothing()
    {
    }

    public void AddPack(int pack)
    {
        // Set only when the spend at the current tier succeeds. A failed spend leaves the tier,
        // the boosters and the buttons unchanged.
        bool cashedOut = false;
        switch (purchases)
        {
            case 1:
                if (Profile.Instance.SpendSc(2000, false))
                {
                    purchases++;
                    SetButtons();
                    cashedOut = true;
                }
                break;
            case 2:
                if (Profile.Instance.SpendSc(5000, false))
                {
                    purchases++;
                    SetButtons();
                    cashedOut = true;
                }
                break;
            case 3:
                if (Profile.Instance.SpendGold(10, false))
                {
                    purchases++;
                    SetButtons();
                    cashedOut = true;
                }
                break;
            case 4:
                if (Profile.Instance.SpendGold(30, false))
                {
                    purchases++;
                    SetButtons();
                    cashedOut = true;
                }
                break;
            default:
                break;
        }

        if (cashedOut)
        {
            // pack chooses which two boosters are set to 0.05 and which button's parent is hidden,
            // so the same pack can't be bought twice. For example, pack 1 hides buttontexts[0].
            switch (pack)
            {
                case 1:
                    Tuning.speedBooster = 0.05f;
                    Tuning.laneBooster = 0.05f;
                    buttontexts[0].transform.parent.gameObject.SetActive(false);
                    break;
                case 2:
                    Tuning.tireBooster = 0.05f;
                    Tuning.tireChangeBooster = 0.05f;
                    buttontexts[1].transform.parent.gameObject.SetActive(false);
                    break;
                case 3:
                    Tuning.bodyBooster = 0.05f;
                    Tuning.repairBooster = 0.05f;
                    buttontexts[2].transform.parent.gameObject.SetActive(false);
                    break;
                case 4:
                    Tuning.fuelBooster = 0.05f;
                    Tuning.refuelBooster = 0.05f;
                    buttontexts[3].transform.parent.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }

        }

    }

    public void StartEvent()
    {
        //emergency call to be sure thant he player has the monster ticket.
        if ((int)Profile.Instance.monsterTickets >= 1)
        {
            CanvasManager.Instance.DestroyHeaderCanvas();
            CanvasManager.Instance.actualEvetnCanvas.StartEventMode();
            // Saved right after the decrement so the spent ticket persists.
            Profile.Instance.monsterTickets = (int)Profile.Instance.monsterTickets - 1;
            SetupManager.Instance.SaveProfile();
            CanvasManager.Instance.DestroyEventBoosterPopupCanvas();
        }
    }

    void Update()
    {
        timer -= Time.deltaTime;
        // The (int) cast truncates, so 3.7 seconds shows 3. Below 1 second a fixed text replaces
        // the number, so 0 is never shown.
        if (timer >= 1)
        {
            GoText.text = "Starting in... " + ((int)timer).ToString();
        }
        else
        {
            GoText.text = "Starting in... :)";
        }
        // StartEvent is tried every frame while the timer is at or below zero. It acts only when
        // at least one ticket is held.
        if (timer <= 0)
            StartEvent();
        progressbar.CurrentValue = timer;
    }

    public void StepTime()
    {
        // Each call cuts half a second off the countdown, which brings StartEvent sooner.
        timer -= 0.5f;
    }
}
