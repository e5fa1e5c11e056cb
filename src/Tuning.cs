/*
 * Tracks a car's fuel, tire and body condition as values from 0 to 1, raising game over when one
 * runs out and driving smoke effects. Update drains fuel every frame and tires during lane changes
 * while a race runs, ApplyDamage lowers body state on hits, and Refuel, RepairTire and
 * RepairDamage restore them. Static boosters shared by all instances scale these rates and are
 * cleared by ResetBoosters. One gameOverSent flag lets only the first depleted state report game
 * over until RepairAllForContinue resets everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tuning : MonoBehaviour
{
    /// <summary>
    /// Boosters act as fractions: a fuel, body or tire booster of 0.2 multiplies drain by 0.8,
    /// while refuel, tire-change and repair boosters of 0.2 multiply restore rates by 1.2.
    /// </summary>
    public static float fuelBooster = 0;
    public static float bodyBooster = 0;
    public static float tireBooster = 0;
    public static float speedBooster = 0;
    public static float laneBooster = 0;
    public static float refuelBooster = 0;
    public static float tireChangeBooster = 0;
    public static float repairBooster = 0;


    private CarControl_Player control;
    private ParticleSystem smoke;
    [Space(8)]
    [HideInInspector]
    public float gasConsuption = 0.0125f;
    private float minConsuption = 0.0025f;
    [HideInInspector]
    public float gas_consuption_change = 0;
    [HideInInspector]
    public float gas_refuel_change = 0;
    [HideInInspector]
    public float tire_abrasion_change = 0;
    [HideInInspector]
    public float tire_changespeed_change = 0;
    [HideInInspector]
    public float damage_rate_change = 0;
    [HideInInspector]
    public float repair_speed_change = 0;
    [Space(8)]
    public int damageLevel = 5;
    [Space(8)]
    public float tireAbrasionMultiplier = 0.01f;
    private List<ParticleSystem> tiresSmoke = new List<ParticleSystem>();
    /// <summary>
    /// Full is 1 and 0 means game over; drain and repair methods clamp to this range.
    /// </summary>
    private float _gasState = 1;
    private float _tireState = 1;
    private float _damageState = 1;
    public float gasState { get { return _gasState; } }
    public float tireState { get { return _tireState; } }
    public float damageState { get { return _damageState; } }



    private bool gameOverSent = false;



    public static void ResetBoosters()
    {
        fuelBooster = 0;
        bodyBooster = 0;
        tireBooster = 0;
        speedBooster = 0;
        laneBooster = 0;
        refuelBooster = 0;
        tireChangeBooster = 0;
        repairBooster = 0;
    }

    [HideInInspector]
    public float damageDelta = 0;
    [HideInInspector]
    private float lastDamage;

    /// <summary>
    /// Amount restored by the latest Refuel call, with allRefuelDelta summing every call; the
    /// repair and tire-change pairs below work the same way.
    /// </summary>
    [HideInInspector]
    public float refuelDelta = 0;
    [HideInInspector]
    public float allRefuelDelta = 0;
	[HideInInspector]
	public float repairDelta = 0;
	[HideInInspector]
	public float allRepairDelta = 0;
	[HideInInspector]
    public float tirechangeDelta = 0;
    [HideInInspector]
    public float allTirechangeDelta = 0;



    private void Awake()
    {
        ParticleSystem[] ss = GetComponentsInChildren<ParticleSystem>();
        foreach (var s in ss)
        {
            if (s.name.Equals("Smoke"))
            {
                smoke = s;
            }
            else if(s.name.Equals("FX_Dust"))
            {
                var emission = s.emission;
                // Tire state is still 1 here, so dust emission starts at zero.
                emission.rateOverTime = _tireState > 0.5f ? 0 : (1 - _tireState) * 50;
                tiresSmoke.Add(s);
            }
        }

        // Per-second drain so a full tank lasts maxDistanceForConsuption at baseSpeed: distance
        // 1000 and speed 20 give 50 seconds, a rate of 0.02.
        gasConsuption = 1 / (TuningManager.Instance.maxDistanceForConsuption / TuningManager.Instance.baseSpeed);
        minConsuption = 1 / (TuningManager.Instance.maxDistanceForConsuptionTuned / TuningManager.Instance.baseSpeed);

        // Each *_change field holds the gap between a base value and its tuned limit.
        gas_consuption_change = gasConsuption - minConsuption;
        gas_refuel_change = TuningManager.Instance.maxGasRefuelSpeed - TuningManager.Instance.gasRefuelSpeed;
        tire_abrasion_change = TuningManager.Instance.tireAbrasion - TuningManager.Instance.minTireAbrasion;
        tire_changespeed_change = TuningManager.Instance.maxTireRepairSpeed - TuningManager.Instance.tireRepairSpeed;
        damage_rate_change = TuningManager.Instance.damageRate - TuningManager.Instance.minDamageRate;
        repair_speed_change = TuningManager.Instance.maxDamageRepair - TuningManager.Instance.damageRepair;
    }

    // Use this for initialization
    void Start ()
    {
        control = GetComponent<CarControl_Player>();
        damageDelta = 0;
    }

    /// <summary>
    /// Global multiplier on fuel drain, shared by every instance.
    /// </summary>
    public static float consuption_rate = 1;

    private void Update()
    {
        // Wear runs only in game, with no game-over reason pending, outside the pit and without
        // god mode.
        if (GameMode.Instance != null &&
          GameMode.Instance.state == GameMode.eState.ingame &&
          GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.None &&
          !GameMode.Instance.carcontrol.GetPit() && !DebugPanel.god_mode)
        {
            lastDamage = _damageState;

            UpdateGas();
            UpdateTire();
            UpdateDamage();

            damageDelta = lastDamage - _damageState;
        }
    }


    private void UpdateDamage()
    {
        if (smoke != null)
        {
            // Smoke appears once body state falls to half or below.
            smoke.gameObject.SetActive(_damageState <= 0.5f);

            if (smoke.gameObject.activeSelf)
            {
                var emission = smoke.emission;
                var color = smoke.colorOverLifetime;
                Gradient grad = color.color.gradient;

                // Doubling maps states 0 to 0.5 onto greys 0 to 1: state 0.25 gives grey 0.5 and
                // emission 0.5 per distance unit.
                float val = _damageState * 2;
                grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(val, val, val, 0.75f), 0.0f), new GradientColorKey(new Color(val, val, val, 1), 1.0f) }, color.color.gradient.alphaKeys);
                color.color = grad;
                emission.rateOverDistance = _damageState > 0.5f ? 0 : 1 - val;
            }
        }
    }

    private void UpdateGas()
    {
        // Slipstream, fuel booster and global rate multiply: bestEffect 0.25 and fuelBooster 0.2
        // leave 0.75 × 0.8 = 0.6 of base drain.
        _gasState -= Time.deltaTime * gasConsuption * (1 - SlipStreamEffect.bestEffect) * (1 - fuelBooster) * consuption_rate;

        if (_gasState < 0)
            _gasState = 0;

        if (_gasState == 0 && !gameOverSent)
        {
            GameMode.Instance.GameOver(GameMode.eGameOverReason.Gas);
            gameOverSent = true;
        }
    }


    private void UpdateTire()
    {
        // Tires wear only while a lane change is in progress.
        if (!control.laneChangeInProgress())
            return;

        // Wear grows with the game multiplier: tireAbrasionMultiplier 0.01 at multiplier 5 scales
        // wear by 1.04.
        _tireState -= Time.deltaTime * (TuningManager.Instance.tireAbrasion * GameComponents.Instance.tireAbrationFineTune) * (1 + tireAbrasionMultiplier * (GameMode.Instance.currentMultiplier - 1)) *
            (1 - tireBooster);


        if (_tireState < 0)
            _tireState = 0;

        if (_tireState == 0 && !gameOverSent)
        {
            GameMode.Instance.GameOver(GameMode.eGameOverReason.Tire);
            gameOverSent = true;
        }

        if (tiresSmoke.Count > 0)
        {
            for(int i = 0; i < tiresSmoke.Count; i++)
            {
                tiresSmoke[i].gameObject.SetActive(_tireState <= 0.5f);

                if (tiresSmoke[i].gameObject.activeSelf)
                {
                    var emission = tiresSmoke[i].emission;
                    var color = tiresSmoke[i].colorOverLifetime;
                    Gradient grad = color.color.gradient;

                    // Smoke shades by tire state at birth and fades out, emitting up to 1000 per
                    // second as state nears zero.
                    float val = _tireState * 2;
                    grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(_tireState, _tireState, _tireState, 1f), 0.0f), new GradientColorKey(new Color(val, val, val, 0), 1.0f) }, color.color.gradient.alphaKeys);
                    color.color = grad;
                    emission.rateOverTime = _tireState > 0.5f ? 0 : (1 - val) * 1000;
                }
            }
        }

    }


    public void Refuel(float rate = 1.0f)
    {
        // A full tank sets refuelDelta to zero and changes nothing.
        if (_gasState == 1)
        {
            refuelDelta = 0;
            return;
        }

            // Delta per second equals gasRefuelSpeed times rate and the refuel booster, on
            // unscaled time.
            refuelDelta = Time.unscaledDeltaTime * TuningManager.Instance.gasRefuelSpeed * rate * (1 + refuelBooster);
        allRefuelDelta += refuelDelta;
        _gasState += refuelDelta;

        if (_gasState > 1)
            _gasState = 1;
    }

    public void RepairTire(float rate = 1.0f)
    {
        if (_tireState == 1)
        {
            tirechangeDelta = 0;
            return;
        }

        tirechangeDelta = Time.unscaledDeltaTime * TuningManager.Instance.tireRepairSpeed * rate * (1 + tireChangeBooster);
        allTirechangeDelta += tirechangeDelta;
        _tireState += tirechangeDelta;

        if (_tireState > 1)
            _tireState = 1;
    }

    public void ApplyDamage(float factor)
    {
        if(DebugPanel.god_mode)
        {
            return;
        }

        // Hits are ignored outside play and while in the pit.
        if(GameMode.Instance.state != GameMode.eState.ingame || GameMode.Instance.carcontrol.GetPit())
        {
            return;
        }

        // damageRate 0.1, factor 2 and bodyBooster 0.25 remove 0.15 of body state.
        _damageState -= TuningManager.Instance.damageRate * factor * (1 - bodyBooster);

        if (_damageState <= 0)
        {
            _damageState = 0;

            if (!gameOverSent)
            {
                GameMode.Instance.GameOver(GameMode.eGameOverReason.Piston);
                gameOverSent = true;
            }
        }
        else if (_damageState > 1)
            _damageState = 1;

        // The damage effect receives the damage level, 1 minus body state, after each hit.
        if (GameMode.Instance.car.splineCar.DamagePS != null)
            GameMode.Instance.car.splineCar.DamagePS.Set(1 - damageState);
    }

    public void RepairDamage()
    {
        if (_damageState == 1)
        {
            repairDelta = 0;
            return;
        }

        repairDelta = Time.unscaledDeltaTime * TuningManager.Instance.damageRepair * (1 + repairBooster);
		allRepairDelta += repairDelta;
		_damageState += repairDelta;

        if (_damageState > 1)
            _damageState = 1;
    }

    /// <summary>
    /// Clearing gameOverSent lets a continued run end again.
    /// </summary>
    public void RepairAllForContinue()
    {
        _damageState = 1;
        _gasState = 1;
        _tireState = 1;
        gameOverSent = false;
    }

    public void ResetDeltas()
    {
        damageDelta = 0;
        refuelDelta = 0;
        repairDelta = 0;
        tirechangeDelta = 0;
    }

    /// <summary>
    /// Leaves the tank two refuel-speed units short of full, so Refuel at rate 1 without boosters
    /// fills it in two seconds; the tire and body setters below follow the same rule.
    /// </summary>
    public void SetGasStateForTutorial()
    {
        _gasState = 1 - TuningManager.Instance.gasRefuelSpeed * 2;
    }

    public void SetTireStateForTutorial()
    {
        _tireState = 1 - TuningManager.Instance.tireRepairSpeed * 2;
    }

    public void SetBodyStateForTutorial()
    {
        _damageState = 1 - TuningManager.Instance.damageRepair * 2;
    }

   
}
