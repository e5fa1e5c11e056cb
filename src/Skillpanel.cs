/*
 * Fills the skill bars each time the panel is enabled. Overall performance comes straight from
 * TuningManager, scaled by 100. Each of the eight skill bars starts from the general skill value
 * in x and MAX_GENERAL_SKILL in y. It then adds every pilot's and paint job's bonus to y, and to x
 * only when that item is unlocked, so each bar shows the unlocked total against the reachable
 * total.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skillpanel : MonoBehaviour
{
	[Header("Toggle Color")][SerializeField()]
	private Color inactiveColor;

	[Header("Progress bars")][SerializeField()]
	private ProgressBar performance;
	[SerializeField()]
	private ProgressBar speedProgress;
	[SerializeField()]
	private ProgressBar laneChangeProgress;

	[SerializeField()]
	[Space(20)]
	private ProgressBar tireWearProgress;
	[SerializeField()]
	private ProgressBar healthProgress;
	[SerializeField()]
	private ProgressBar fuelConsumptionProgress;

	[SerializeField()]
	[Space(20)]
	private ProgressBar tireChangeSpeedProgress;
	[SerializeField()]
	private ProgressBar repairSpeedProgress;
	[SerializeField()]
	private ProgressBar refuelSpeedProgress;

  private void OnEnable()
  {
    UpdateValues();
  }
  
  private void UpdateValues()
  {    
    // The maximum is assigned before the current value, in the same order as for the skill bars
    // below.
    performance.MaxValue = TuningManager.MaxPerformance * 100;
    performance.CurrentValue = TuningManager.CurrentPerformance * 100;

    List<BaseTuning> collectables = new List<BaseTuning>();
    collectables.AddRange(TuningManager.Pilots);
    collectables.AddRange(TuningManager.PaintJobs);

    // In each pair, x accumulates what the player has and y what could be reached.
    Vector2 speed = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.Speed), TuningManager.MAX_GENERAL_SKILL);
    Vector2 lanechange = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.LaneChange), TuningManager.MAX_GENERAL_SKILL);
    Vector2 fuelconsumtion = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.FuelConsumption), TuningManager.MAX_GENERAL_SKILL);
    Vector2 tirewear = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.TireWear), TuningManager.MAX_GENERAL_SKILL);
    Vector2 health = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.Health), TuningManager.MAX_GENERAL_SKILL);
    Vector2 refuel = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.RefuelSpeed), TuningManager.MAX_GENERAL_SKILL);
    Vector2 tirechange = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.TireChangeSpeed), TuningManager.MAX_GENERAL_SKILL);
    Vector2 repair = new Vector2(TuningManager.Instance.GetGeneralSkillValue(SkillType.RepairSpeed), TuningManager.MAX_GENERAL_SKILL);


    // Example: general speed 2, max 5, one unlocked pilot with Speed 0.5 and one locked paint job
    // with Speed 1. That gives x = 2.5 and y = 6.5, so the speed bar reads 250 out of 650.
    for (int i = 0; i < collectables.Count; i++)
    {
      

      BaseTuning current = collectables[i];      

      speed.y += current.Speed;
      lanechange.y += current.LaneChange;
      fuelconsumtion.y += current.FuelConsumption;
      tirewear.y += current.TireWear;
      health.y += current.Health;
      refuel.y += current.RefuelSpeed;  
      tirechange.y += current.TireChangeSpeed;
      repair.y += current.RepairSpeed;

      // Locked items still raise the maximum above but add nothing to the current value.
      if (TuningManager.Instance.ItemUnlocked(current))
      {        
        speed.x += current.Speed;
        lanechange.x += current.LaneChange;
        fuelconsumtion.x += current.FuelConsumption;
        tirewear.x += current.TireWear;
        health.x += current.Health;
        refuel.x += current.RefuelSpeed;
        tirechange.x += current.TireChangeSpeed;
        repair.x += current.RepairSpeed;

      }
    }

    // Scaling by 100 and rounding turns fractional bonuses into whole bar values. All maxima are
    // set before the current values, so each bar receives its new range first.
    speedProgress.MaxValue = Mathf.Round(speed.y * 100);
    laneChangeProgress.MaxValue = Mathf.Round(lanechange.y * 100);
    tireWearProgress.MaxValue = Mathf.Round(tirewear.y * 100);
    healthProgress.MaxValue = Mathf.Round(health.y * 100);
    fuelConsumptionProgress.MaxValue = Mathf.Round(fuelconsumtion.y * 100);
    tireChangeSpeedProgress.MaxValue = Mathf.Round(tirechange.y * 100);
    repairSpeedProgress.MaxValue = Mathf.Round(repair.y * 100);
    refuelSpeedProgress.MaxValue = Mathf.Round(refuel.y * 100);


    speedProgress.CurrentValue = Mathf.Round(speed.x * 100);
    laneChangeProgress.CurrentValue = Mathf.Round(lanechange.x * 100);
    tireWearProgress.CurrentValue = Mathf.Round(tirewear.x * 100);
    healthProgress.CurrentValue = Mathf.Round(health.x * 100);
    fuelConsumptionProgress.CurrentValue = Mathf.Round(fuelconsumtion.x * 100);
    tireChangeSpeedProgress.CurrentValue = Mathf.Round(tirechange.x * 100);
    repairSpeedProgress.CurrentValue = Mathf.Round(repair.x * 100);
    refuelSpeedProgress.CurrentValue = Mathf.Round(refuel.x * 100);


  }
}
