/*
 * Drives a set of particle systems from a damage value between 0 and 1: each entry's curves map
 * damage to emission rate, start size, lifetime and colour, scaled by multipliers cached in Start.
 * Set applies a damage level at once, while Repair fades damage toward one minus GameMode's tuning
 * damage state over repairFade seconds in Update. Entries with randomEmit alternate random-length
 * quiet and emitting phases while their rate curve is above zero. Crashed freezes updates,
 * stopping some entries and zeroing the start speed of the rest.
 */
using Spirit604.Extensions;
using UnityEngine;

/// <summary>
/// One particle system with its damage curves; the orig fields, emission and main are filled in
/// Start, and delay and duration are ranges passed to VectorExtension.RandomVec.
/// </summary>
[System.Serializable]
public class DamagePSObject
{
    public ParticleSystem pS;
    public ParticleSystem.MainModule main;
    public ParticleSystem.EmissionModule emission;
    public AnimationCurve curveStartSize;
    public AnimationCurve curveLifeTime;
    public bool useGradiens = true;
    public bool useSpeed = false;
    public AnimationCurve curveSpeed;
    public AnimationCurve curveEmissionRate;
    public Gradient colorGrad;
    public bool randomEmit = false;
    public bool emit = false;
    public Vector2 delay;
    public float _delay = 0;
    public Vector2 duration;
    public float _duration = 0;
    public bool killOnFinalCrash = false;

    public float origRate = 0;
    public float origDistRate = 0;
    public float origSpeed = 0;
    public float origLife = 0;
    public float origSize = 0;
    public float origSizeMin = 0;
    public bool itsOn = false;
    public float rate = 0;
}

public class DamagePS : MonoBehaviour
{
    [Range(0f, 1f)]
    public float damage = 0;
    [SerializeField]
    private DamagePSObject[] objList;
    private float _repairFade = 0;
    private bool inited = false;
    private bool repairing = false;
    private float dam = 0;
    private float nextDam = 0;
    private float repairFrom = 0;
    [SerializeField]
    private bool useDistanseRate = true;
    [SerializeField]
    private float repairFade = 2;

    void Start()
    {
        damage = 0;
        for( int i = 0; i < objList.Length; i++ )
        {
            DamagePSObject d = objList[ i ];
            d.emission = d.pS.emission;
            d.main = d.pS.main;
            // Original multipliers are cached so damage scaling multiplies them instead of
            // compounding on the last applied value.
            d.origRate = d.emission.rateOverTimeMultiplier;
            d.origDistRate = d.emission.rateOverDistanceMultiplier;
            d.origLife = d.main.startLifetimeMultiplier;
            d.origSize = d.main.startSizeMultiplier;
            d.pS.Stop(true);
        }
        inited = true;
    }
    /// <summary>
    /// A negative argument, the default, re-applies the current damage; any call cancels a running
    /// repair fade.
    /// </summary>
    public void Set( float d = -1 )
    {
        if( repairing )
            repairing = false;
        SetDamage( d );
    }
    void SetDamage( float d )
    {
        // Before Start or after Crashed only the damage field changes.
        if( d >= 0 )
            damage = d;
        if( !inited )
            return;
        for( int i = 0; i < objList.Length; i++ )
        {
            DamagePSObject di = objList[ i ];
            di.rate = di.curveEmissionRate.Evaluate( damage );
            // Only one rate mode is non-zero: with useDistanseRate emission follows distance
            // travelled, otherwise time.
            if ( useDistanseRate )
            {
                di.emission.rateOverDistanceMultiplier = di.rate * di.origDistRate;
                di.emission.rateOverTimeMultiplier = 0;
            }
            else
            {
                di.emission.rateOverTimeMultiplier = di.rate * di.origRate;
                di.emission.rateOverDistanceMultiplier = 0;
            }
            // Random-emit entries are started and stopped by Update instead.
            if (!di.randomEmit)
            {
                if (di.rate <= 0)
                    di.pS.Stop(true);
                else
                    di.pS.Play(true);
            }
            di.main.startSizeMultiplier = di.curveStartSize.Evaluate( damage ) * di.origSize;
            di.main.startLifetimeMultiplier = di.curveLifeTime.Evaluate( damage ) * di.origLife;
            if ( di.useGradiens )
                di.main.startColor = di.colorGrad.Evaluate( damage );
        }
    }
    void Update()
    {
        if( !inited )
            return;
        if ( repairing )
        {
            if ( _repairFade > 0 )
            {
                _repairFade -= Time.deltaTime;
                // Runs from repairFrom at the start of the fade to nextDam at its end; with
                // repairFade 2, repairFrom 0.8 and nextDam 0.2, after 0.5 s the value is 0.2 + 0.6
                // * 0.75 = 0.65.
                dam = Mathf.Lerp(nextDam, repairFrom, _repairFade / repairFade);
            }
            else
            {
                dam = nextDam;
                SetDamage(dam);
                repairing = false;
            }
            
            SetDamage(dam);
        }
        for( int i = 0; i < objList.Length; i++ )
        {
            DamagePSObject di = objList[ i ];
            // Alternates a quiet phase of _delay seconds and an emitting phase of _duration
            // seconds, each drawn anew when the other ends.
            if ( di.randomEmit && di.curveEmissionRate.Evaluate( damage ) > 0 )
            {
                if( !di.emit )
                {
                    if( di._delay > 0 )
                    {
                        if ( di.pS.isPlaying )
                            di.pS.Stop( true );
                        di._delay -= Time.deltaTime;
                    }
                    else
                    {
                        di._duration = VectorExtension.RandomVec( di.duration );
                        di.emit = true;
                    }
                }
                else
                {
                    if( di._duration > 0 )
                    {
                        if ( !di.pS.isPlaying )
                            di.pS.Play( true );
                        di._duration -= Time.deltaTime;
                    }
                    else
                    {
                        di._delay = VectorExtension.RandomVec(di.delay);
                        di.emit = false;
                    }
                }
            }
            // An entry whose rate curve reads zero at the current damage is stopped whatever phase
            // it is in.
            if ( di.randomEmit && di.curveEmissionRate.Evaluate( damage ) <= 0 )
                di.pS.Stop(true);
        }
    }
    public void Crashed()
    {
        // Clearing inited stops Update and SetDamage from changing the systems afterwards.
        inited = false;
        for(int i = 0; i < objList.Length; i++)
        {
            DamagePSObject di = objList[i];
            if (di.killOnFinalCrash)
                di.pS.Stop(true);
            else
            {
                // Other entries keep emitting, but their particles start with zero speed.
                di.main.startSpeedMultiplier = 0 * di.origSpeed;
            }
        }
    }
    public void Repair()
    { 
        // Targets one minus the tuning's damage state, fading from the current damage over
        // repairFade seconds.
        nextDam = 1 - GameMode.Instance.tuning.damageState;
        repairFrom = damage;
        _repairFade = repairFade;
        repairing = true;
    }
}
