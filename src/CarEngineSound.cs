/*
 * Builds a car engine sound from a set of looping clips, each covering an RPM band, by simulating
 * an RPM value and mapping it onto the active loop's pitch and volume every frame. Update runs a
 * state machine over EngineState (load, shift, slow, collision, RPM, idle, donut, stop, pit-out),
 * where each state moves RPM at its own rate and decides whether the loaded or unloaded clip
 * plays, then calls RPMUpdate to clamp RPM and push it to the AudioSources. SwitchEngineState is
 * the only place engineState is assigned, and it draws the random timings each state uses. Public
 * methods such as Speed, Slow, EngineCollision, Donut and SetPitMode let other code drive it. For
 * the player car, gears change as RPM leaves the current loop's band, and spline curvature and
 * lane changes shape the revs; other cars skip updating in game when far from the player.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using System.Collections.Generic;

public class CarEngineSound : MonoBehaviour
{
    float origPlayerVol;
    /// <summary>
    /// Picks the "Player" or "Enemy" mixer group in Start and gates the turn, lane-change,
    /// automatic-shift and pit-volume logic.
    /// </summary>
    public bool Player;
    float _playerDistance;
    /// <summary>
    /// Cached lazily in Update for non-player cars and used only to measure their distance to the
    /// player.
    /// </summary>
    Transform playerCar;
    private AudioSource source;

    public bool outro;
    Rigidbody body;
    SplineCar splineCar;
    [HeaderAttribute("Menu")]
    public bool menu;
    float _delay;
    float _duration;
    bool delayOn;

    [HeaderAttribute("Adjust")]
    public float RPMSpeed;
    float origRPMSpeed;
    float _RPMSpeed;
    public float RPMSlow;
    float _RPMSlow;

    public float RPM;
    public float mainVolume = 1.0f;
    [SerializeField]
    private float playerDistance = 50f;
    public EngineState _EngineState {
        get { return engineState; }
    }
    [SerializeField]
    EngineState engineState;
    /// <summary>
    /// Records only RPM or slow; GetNextLoop reads it to decide whether a shift moves up or down
    /// one loop.
    /// </summary>
    EngineState lastEngineState;
    /// <summary>
    /// Selects the loop's clipOn (true) or clipOff (false) in RPMUpdate; states set it to show
    /// whether the engine is under load.
    /// </summary>
    bool loaded;

    [HeaderAttribute("Idle Engine")]
    [SerializeField]
    private AudioSource idleSource;
    [SerializeField]
    private EngineLoop idleEngine;
    EngineIdleState tremoloState;
    ShiftState shiftState = ShiftState.shiftOut;
    [SerializeField]
    Vector2 delay = new Vector2(3, 6);
    [SerializeField]
    Vector2 duration = new Vector2(3, 6);
    [SerializeField]
    int minInGameGearShift = 3;
    [SerializeField]
    int minTurnGearShift = 4;

    [HeaderAttribute("RPM Tremolo")]
    [SerializeField]
    Vector2 tremoloPitch = new Vector2(-500, 100);
    [SerializeField]
    Vector2 tremoloDelay = new Vector2(1f, 2f);
    [SerializeField]
    Vector2 tremoloDuration = new Vector2(1f, 1f);
    float _tremoloPitch;
    float _tremoloDelay;
    float _tremoloDuration;
    float _tremoloDurationT;
    float lastRPM;
    [HeaderAttribute("Shift")]
    [SerializeField]
    Vector2 shiftTime = new Vector2(0.4f, 0.7f);
    float _shiftTime;
    float _shiftTimeR;
    /// <summary>
    /// Only x is read here: the RPM per second added while a shift is held.
    /// </summary>
    public Vector2 RPMShift = new Vector2(3000f, 300f);
    [HeaderAttribute("Turn")]
    [SerializeField]
    float turnOffset;
    [SerializeField]
    float turnAngle = -3f;
    [SerializeField]
    Vector2 turnAngleDelay = new Vector2(1.7f, 0.5f);
    float _turnAngleDelay;
    [SerializeField]
    Vector2 RPMTurn = new Vector2(200f, 600f);
    float angle,
          tempAngle;
    [HeaderAttribute("Collision")]
    [SerializeField]
    Vector2 RPMCol = new Vector2(1500f, 4000f);
    [SerializeField]
    Vector2 RPMDuration = new Vector2(1f, 3f);
    float _RPMCol;
    float _RPMDuration;

    [HeaderAttribute("Load")]
    [SerializeField]
    Vector2 RPMLoad = new Vector2(1500f, 4000f);
    [SerializeField]
    Vector2 RPMLoadDuration = new Vector2(1f, 3f);
    float _RPMLoad;
    float _RPMLoadDuration;
    [HeaderAttribute("PIT")]
    [SerializeField]
    float pitOutDelay = 1.5f;
    [SerializeField]
    float pitOutSpinUp = 2f;
    [SerializeField]
    float pitOutdB = 3f;
    float _pitOutDelay;

    /// <summary>
    /// Index of the loop whose lower bound, plus one, is the RPM floor in the idle and donut
    /// states.
    /// </summary>
    [SerializeField]
    int minGearShift = 1;
    [SerializeField]
    Vector2 loopTime = new Vector2(0.4f, 0.7f);
    [SerializeField]
    Vector2 spinUpTime = new Vector2(0.4f, 0.7f);
    [SerializeField]
    Vector2 idleTime = new Vector2(0.2f, 0.9f);
    [SerializeField]
    Vector2 RPMspinUp = new Vector2(1500f, 4000f);
    /// <summary>
    /// y is the ceiling where a rev triggers a blow-off sound; after that RPM falls until it
    /// reaches x, when revving may resume.
    /// </summary>
    [SerializeField]
    Vector2 maxspinUp = new Vector2(5000f, 6100f);
    [SerializeField]
    float RPMSpinDown = 1500f;
    [SerializeField]
    float RPMSpinUpPitch = 0.5f;
    [SerializeField]
    float RPMSpinUpVol = 0.5f;
    /// <summary>
    /// Scales the donut force into RPM added per frame; that step is not multiplied by
    /// Time.deltaTime.
    /// </summary>
    [SerializeField]
    float doNutAdj = 100f;
    float _loopTime;
    float _spinUpTime;
    float _idleTime;
    float _RPMspinUp;
    bool maxed;
    float _RPMSpinUpPitch;
    float _RPMSpinUpVOl;
    /// <summary>
    /// Set by Donut as the force magnitude minus 20; a donut only revs while it exceeds 0.2.
    /// </summary>
    float _donaut;
    EngineIdleState idleState;

    [HeaderAttribute("Sounds")]
    [SerializeField]
    private EngineLoop[] engineLoops;
    [HeaderAttribute("Blow")]
    [SerializeField]
    private AudioClip[] blows;
    [SerializeField]
    private AudioSource sourceFX;
    [Space(20)]
    private EngineLoop currentLoop;
    private EngineLoop nextLoop;

    [SerializeField]
    AudioSource introSource;
    [SerializeField]
    AudioSource inGameSource;
    float origPitch, origVol;
    AudioClip _clip;
    /// <summary>
    /// Body speed captured on entering the stop state; the stop block divides by it.
    /// </summary>
    float stopSpeed;
    /// <summary>
    /// True from the moment the player's lanes differ until they match; it freezes RPM climbing and
    /// ends a tremolo.
    /// </summary>
    bool laneChange;
    AudioMixer mixer;
    GameMode.eState lastState;
    /// <summary>
    /// pitMode lifts the in-game RPM floor and forces both volumes to 2; paused makes Update return
    /// at once.
    /// </summary>
    bool pitMode, paused;

    private void Start()
    {
        // Every source shares the first group matching the name, so the mixer's "Player" or
        // "Enemy" group must exist.
        mixer = SoundManager.Instance.mixer;
        string group = Player ? "Player" : "Enemy";
        AudioMixerGroup[] groups = SoundManager.Instance.mixer.FindMatchingGroups(group);
        idleSource.outputAudioMixerGroup = groups[0];
        introSource.outputAudioMixerGroup = groups[0];
        inGameSource.outputAudioMixerGroup = groups[0];
        sourceFX.outputAudioMixerGroup = groups[0];
        if (GameMode.Instance)
        {
            body = GameMode.Instance.car.GetBody();
            splineCar = GameMode.Instance.car.splineCar;
        }

        // OnEnable runs before Start and may already have set source to the intro or in-game
        // source; the component's own AudioSource is only a fallback.
        if (source == null)
        {
            source = GetComponent<AudioSource>();
        }
        origVol = source.volume;
        origPitch = source.pitch;
        // The player engine volume read here is what pit-out ramps from and what leaving pit-out
        // restores.
        mixer.GetFloat("PlayerEngineVol", out origPlayerVol);
        _RPMSlow = RPMSlow;
        _RPMSpeed = RPMSpeed;
        origRPMSpeed = RPMSpeed;
        currentLoop = engineLoops[0];
        _turnAngleDelay = turnAngleDelay.x;
    }

    public void SwitchEngineState(EngineState state)
    {
        if (state == engineState) return;
        // Each real change rolls a new tremolo delay, so the RPM state always begins with a fresh
        // wait before any tremolo.
        _tremoloDelay = Random.Range(tremoloDelay.x, tremoloDelay.y);

        if (Player)
        {
            if (state == EngineState.pitOut)
            {
                // pitOut counts its timer up from zero, so it is reset on every entry.
                _pitOutDelay = 0;
            }
            // Leaving pit-out for RPM undoes the boosted climb rate and mixer gain that the
            // pit-out ramp applied.
            if (engineState == EngineState.pitOut && state == EngineState.RPM)
            {
                RPMSpeed = origRPMSpeed;
                mixer.SetFloat("PlayerEngineVol", origPlayerVol);
            }
        }
        if (state == EngineState.shift)
        {
            _shiftTime = Random.Range(shiftTime.x, shiftTime.y);
            _shiftTimeR = _shiftTime;
        }
        if (state == EngineState.idle)
        {
            _loopTime = Random.Range(loopTime.x, loopTime.y);
            idleState = EngineIdleState.loop;
        }
        if (state == EngineState.coll)
        {
            _RPMCol = Random.Range(RPMCol.x, RPMCol.y);
            _RPMDuration = Random.Range(RPMDuration.x, RPMDuration.y);
            // A collision abandons any shift in progress, so the RPM state may start a new shift
            // afterwards.
            shiftState = ShiftState.shiftOut;
        }
        if (state == EngineState.stop)
        {
            // BodySpeed at entry becomes the reference the stop block divides the current speed
            // by.
            stopSpeed = GameMode.Instance.car.BodySpeed();
        }
        if (state == EngineState.load)
        {
            _RPMLoad = Random.Range(RPMLoad.x, RPMLoad.y);
            _RPMLoadDuration = Random.Range(RPMLoadDuration.x, RPMLoadDuration.y);
        }
        engineState = state;
        // Only these two states are remembered, so coll, load or shift in between do not change
        // which way the next shift goes.
        if (engineState == EngineState.RPM || engineState == EngineState.slow)
        {
            lastEngineState = engineState;
        }

        if (state == EngineState.unknown)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Moves the automatic gearbox. shiftIN changes nothing else; shiftOut steps currentLoop to the
    /// adjacent loop, drops RPM to its lower bound and starts the load dip that follows a gear
    /// change.
    /// </summary>
    private void SwitchShift(ShiftState state)
    {
        if (shiftState == state) return;
        shiftState = state;
        if (state == ShiftState.shift)
        {
            SetRPM(false);
        }
        if (state == ShiftState.shiftOut)
        {
             SetRPM();
             SwitchEngineState(EngineState.load);
        }
    }
    
    void Update()
    {
        // While paused by SoundManager nothing runs, so timers and RPM hold their values.
        if (paused) return;
        if (engineState == EngineState.unknown)
        {
            if (source.isPlaying)
            {
                source.Stop();
            }
            if (idleSource != null && idleSource.isPlaying)
            {
                idleSource.Stop();
            }
            return;
        }

        // The menu car alternates: after a duration in slow it goes to load for a delay, then back
        // to slow. With delayOn false and _duration at 0 on the first frame, it enters load at
        // once.
        if (menu)
        {
            if (delayOn)
            {
                if (_delay > 0)
                {
                    _delay -= Time.deltaTime;
                }
                else
                {
                    _duration = duration.RandomVec();
                    SwitchEngineState(EngineState.slow);
                    delayOn = false;
                }
            }
            else
            {
                if (_duration > 0)
                {
                    _duration -= Time.deltaTime;
                }
                else
                {
                    _delay = delay.RandomVec();
                    SwitchEngineState(EngineState.load);
                    delayOn = true;
                }
            }
        }

        if (GameMode.Instance && !Player && playerCar == null)
        {
            playerCar = GameMode.Instance.car.splineCar.SplineObject.transform;
        }
        // For other cars the player's transform is cached once from GameMode and reused every
        // frame.
        if (GameMode.Instance && !Player)
        {
            _playerDistance = (transform.position - playerCar.position).magnitude;
        }
        if (GameMode.Instance && !Player && GameMode.Instance.state == GameMode.eState.ingame &&
            _playerDistance > playerDistance)
        {
            return;
        }

        if (GameMode.Instance && Player)
        {
            // Yaw of the spline turnOffset ahead minus the yaw at the car; a value below turnAngle
            // means a turn the engine should ease off for.
            angle = GetSplineAngle(turnOffset) - GetSplineAngle(0.0f);
        }

        if (GameMode.Instance && Player && GameMode.Instance.state == GameMode.eState.ingame && GetCurrentLoopID() >= minTurnGearShift &&
            angle < turnAngle)
        {
            if (engineState == EngineState.RPM ||
                engineState == EngineState.shift)
            {
                // The delay counts down only while the turn persists in RPM or shift, so brief
                // wiggles do not drop the revs.
                if (_turnAngleDelay <= 0)
                {
                    SwitchEngineState(EngineState.slow);
                    _turnAngleDelay = turnAngleDelay.y;
                }
                else
                {
                    _turnAngleDelay -= Time.deltaTime;
                }
            }
        }

        // Not limited to the player: for other cars angle stays 0, which is above the default
        // turnAngle of -3, so in game a slow non-player car moves to load after the delay.
        if (GameMode.Instance && GameMode.Instance.state == GameMode.eState.ingame && engineState == EngineState.slow && angle > turnAngle)
        {
            if (_turnAngleDelay <= 0)
            {
                SwitchEngineState(EngineState.load);
                _turnAngleDelay = turnAngleDelay.x;
            }
            else
            {
                _turnAngleDelay -= Time.deltaTime;
            }
        }


        if (GameMode.Instance && Player && !laneChange &&
            GameMode.Instance.state == GameMode.eState.ingame && GetCurrentLoopID() >= minInGameGearShift &&
            GameMode.Instance.carcontrol.currentLane != GameMode.Instance.carcontrol.desiredLane)
        {
            laneChange = true;
        }
        if (laneChange && GameMode.Instance.carcontrol.currentLane == GameMode.Instance.carcontrol.desiredLane)
        {
            laneChange = false;
        }
        //load
        if (engineState == EngineState.load)
        {
            // First the engine dips: RPM falls at _RPMLoad for the rolled duration; then it climbs
            // at _RPMSpeed back to the current loop's lower bound before RPM takes over.
            if (_RPMLoadDuration > 0)
            {
                _RPMLoadDuration -= Time.deltaTime;

                if (!loaded)
                {
                    loaded = true;
                }

                if (RPM > 0)
                {
                    RPM -= Time.deltaTime * _RPMLoad;
                }
                RPMUpdate(false);
            }
            else
            {
                if (RPM < currentLoop.RPMRange.x)
                {
                    if (!loaded)
                    {
                        loaded = true;
                    }
                    RPM += Time.deltaTime * _RPMSpeed;
                    RPMUpdate(false);
                }
                else
                {
                    SwitchEngineState(EngineState.RPM);
                }
            }
        }

        //shift
        if (engineState == EngineState.shift)
        {
            // Shift is entered only from the RPM block with shiftState set to shiftIN; RPM keeps
            // rising until the timer runs out, then SwitchShift moves to the next loop.
            if (shiftState == ShiftState.shiftIN)
            {
                // The check comes before the decrement, so the shift lasts one frame longer than
                // the rolled time.
                if (_shiftTime <= 0)
                {
                    SwitchShift(ShiftState.shiftOut);
                }
                _shiftTime -= Time.deltaTime;

                if (loaded)
                {
                    loaded = false;
                }
                if (RPM < engineLoops[engineLoops.Length - 1].RPMRange.y)
                {
                    RPM += Time.deltaTime * RPMShift.x;
                }
                RPMUpdate(false);
            }
        }
        //slow
        if (engineState == EngineState.slow)
        {
            if (!CheckCurrentLoop())
            {
                currentLoop = GetCurrentLoop();
            }

            if (loaded)
            {
                loaded = false;
            }
            if (RPM > 0)
            {
                if (GameMode.Instance)
                {
                    // The fall rate grows with how sharp the turn is; with angle -6, turnOffset 30
                    // and RPMTurn.x 200, RPM drops by 40 per second.
                    RPM -= Time.deltaTime * ((Mathf.Abs(angle) / turnOffset) * RPMTurn.x);
                }
                else
                {
                    RPM -= Time.deltaTime * (RPMTurn.x);
                }
            }
            RPMUpdate(true);
            
        }


        //collision
        if (engineState == EngineState.coll)
        {
            // RPM falls at the rolled _RPMCol for the rolled duration, then the loop is chosen
            // from wherever RPM landed and the load state starts.
            if (_RPMDuration > 0)
            {
                _RPMDuration -= Time.deltaTime;

                if (loaded)
                {
                    loaded = false;
                }
                if (RPM > 0)
                {
                    RPM -= Time.deltaTime * _RPMCol;
                }
            }
            else
            {
                currentLoop = GetCurrentLoop();
                SwitchEngineState(EngineState.load);
            }
            RPMUpdate(true);
            
        }

        //RPM
        if (engineState == EngineState.RPM)
        {
            // Non-player cars have no automatic gearbox, so their loop simply follows RPM.
            if (!Player && !CheckCurrentLoop())
            {
                currentLoop = GetCurrentLoop();
            }
            if (menu)
            {
                if (RPM < engineLoops[minInGameGearShift].RPMRange.x)
                {
                    RPM = engineLoops[minInGameGearShift].RPMRange.x + 1;
                }
                currentLoop = GetCurrentLoop();
            }
            // A player's gear changes when RPM leaves the current band, unless already in the top
            // loop.
            if (Player && shiftState == ShiftState.shiftOut &&
                GetCurrentLoopID() < engineLoops.Length - 1 && !CheckCurrentLoop())
            {
                SwitchShift(ShiftState.shiftIN);
                SwitchEngineState(EngineState.shift);
            }

            if (!loaded)
            {
                loaded = true;
            }
            if (tremoloState == EngineIdleState.loop)
            {
                // Below the top loop RPM always climbs, so tremolo can only start in the top loop
                // once its delay has run out; a lane change pauses both the climb and the delay.
                if (_tremoloDelay > 0 || 
                    GetCurrentLoopID() < engineLoops.Length - 1)
                {
                    if (!laneChange)
                    {
                        RPM += Time.deltaTime * _RPMSpeed;
                        _tremoloDelay -= Time.deltaTime;
                    }
                }
                else
                {
                    _tremoloDuration = _tremoloDurationT = Random.Range(tremoloDuration.x, tremoloDuration.y);
                    _tremoloPitch = Random.Range(tremoloPitch.x, tremoloPitch.y);
                    lastRPM = RPM;
                    tremoloState = EngineIdleState.spinUp;
                }
            }

            if (tremoloState == EngineIdleState.spinUp)
            {
                if (_tremoloDuration > 0)
                {
                    // The weight falls from 1 to 0 over the tremolo, so each frame pulls RPM
                    // harder toward lastRPM plus the offset; with lastRPM 6000 and offset -500 it
                    // ends at 5500.
                    RPM = Mathf.Lerp(lastRPM + _tremoloPitch, RPM, _tremoloDuration / _tremoloDurationT);
                    _tremoloDuration -= Time.deltaTime;
                }
                if (_tremoloDuration <= 0 || laneChange)
                {
                    _tremoloDelay = Random.Range(tremoloDelay.x, tremoloDelay.y);
                    tremoloState = EngineIdleState.loop;
                }
            }
            RPMUpdate(true);
        }

        //idle
        if (engineState == EngineState.idle)
        {
            if (!CheckCurrentLoop())
            {
                currentLoop = GetCurrentLoop();
            }
            // Idle cycles through three phases: spin down for _loopTime, rev up for _spinUpTime,
            // hold for _idleTime, then back to spinning down.
            if (idleState == EngineIdleState.loop)
            {
                if (_loopTime > 0)
                {
                    _loopTime -= Time.deltaTime;

                    if (loaded)
                    {
                        loaded = false;
                    }
                    if (RPM > 0)
                    {
                        RPM -= Time.deltaTime * RPMSpinDown;
                    }
                }
                else
                {
                    _spinUpTime = Random.Range(spinUpTime.x, spinUpTime.y);
                    _RPMspinUp = Random.Range(RPMspinUp.x, RPMspinUp.y);
                    idleState = EngineIdleState.spinUp;
                }
            }

            if (idleState == EngineIdleState.spinUp)
            {
                if (_spinUpTime > 0)
                {
                    // The spin-up timer only runs while revving below the ceiling, so time spent
                    // falling back after a blow-off does not count toward it.
                    if (RPM < maxspinUp.y & !maxed)
                    {
                        if (!loaded)
                        {
                            loaded = true;
                        }
                        _spinUpTime -= Time.deltaTime;
                        RPM += Time.deltaTime * _RPMspinUp;
                        _RPMSpinUpPitch += Time.deltaTime * _RPMspinUp;
                        _RPMSpinUpVOl += Time.deltaTime * _RPMspinUp;
                        if (maxed)
                        {
                            maxed = false;
                        }
                    }
                    // Hitting the ceiling plays one random blow-off clip unless one is still
                    // playing, and rolls the hold time, doubled before the intro.
                    if (RPM >= maxspinUp.y & !maxed)
                    {
                        maxed = true;
                        if (loaded)
                        {
                            loaded = false;
                        }
                        if (!sourceFX.isPlaying)
                        {
                            sourceFX.clip = blows[Random.Range(0, blows.Length)];
                            sourceFX.Play();
                        }
                            
                        _idleTime = Random.Range(idleTime.x, idleTime.y);
                       if (GameMode.Instance && GameMode.Instance.state == GameMode.eState.pre_intro)
                        {
                            _idleTime *= 2f;
                        }
                    }
                    // After a blow-off RPM falls at half the rev rate down to maxspinUp.x, then
                    // revving resumes, so one spin-up window can produce several blow-offs.
                    if (maxed && RPM > maxspinUp.x)
                    {
                        if (loaded)
                        {
                            loaded = false;
                        }
                        RPM -= Time.deltaTime * _RPMspinUp * 0.5f;
                        _RPMSpinUpPitch -= Time.deltaTime * _RPMspinUp;
                        _RPMSpinUpVOl += Time.deltaTime * _RPMspinUp;
                    }
                    if (maxed && RPM <= maxspinUp.x)
                    {
                        maxed = false;
                    }
                }
                else
                {
                    _idleTime = Random.Range(idleTime.x, idleTime.y);
                    idleState = EngineIdleState.idle;
                }
            }

            if (idleState == EngineIdleState.idle)
            {
                if (loaded)
                {
                    loaded = false;
                }
                if (_idleTime > 0)
                {
                    _idleTime -= Time.deltaTime;
                }
                else
                {
                    _loopTime = Random.Range(loopTime.x, loopTime.y);
                    if (GameMode.Instance && GameMode.Instance.state == GameMode.eState.pre_intro)
                    {
                        // Before the intro the spin-down phase lasts three times as long, spacing
                        // out the revs.
                        _loopTime *= 3f;
                    }
                    idleState = EngineIdleState.loop;
                }
            }

            RPMUpdate(false);
        }

        // Donut reuses the idle spin-down and rev phases, but the rev step comes from the donut
        // force instead of a timer and has no hold phase.
        if (engineState == EngineState.donut)
        {
            if (!CheckCurrentLoop())
            {
                currentLoop = GetCurrentLoop();
            }
            if (idleState == EngineIdleState.loop)
            {
                if (_loopTime > 0)
                {
                    _loopTime -= Time.deltaTime;

                    if (loaded)
                    {
                        loaded = false;
                    }
                    if (RPM > 0)
                    {
                        RPM -= Time.deltaTime * RPMSpinDown;
                    }
                }
                else
                {
                    _spinUpTime = Random.Range(spinUpTime.x, spinUpTime.y);
                    _RPMspinUp = Random.Range(RPMspinUp.x, RPMspinUp.y);
                    idleState = EngineIdleState.spinUp;
                }
            }

            if (idleState == EngineIdleState.spinUp)
            {

                // Set only by Donut, so a force of magnitude 20.2 or less sends the engine back to
                // spinning down and it keeps cycling until Donut is called again.
                if (_donaut > 0.2f)
                {
                    if (RPM < maxspinUp.y & !maxed)
                    {
                        if (!loaded)
                        {
                            loaded = true;
                        }
                        RPM += _donaut * doNutAdj * _RPMspinUp;
                        _RPMSpinUpPitch += Time.deltaTime * _RPMspinUp;
                        if (maxed)
                        {
                            maxed = false;
                        }
                    }
                    if (RPM >= maxspinUp.y & !maxed)
                    {
                        maxed = true;
                        if (loaded)
                        {
                            loaded = false;
                        }
                        if (!sourceFX.isPlaying)
                        {
                            sourceFX.clip = blows[Random.Range(0, blows.Length)];
                            sourceFX.Play();
                        }
                    }
                    if (maxed && RPM > maxspinUp.x)
                    {
                        if (loaded)
                        {
                            loaded = false;
                        }
                        RPM -= _donaut * doNutAdj * _RPMspinUp * 0.5f;
                        _RPMSpinUpPitch -= Time.deltaTime * _RPMspinUp;
                    }
                    if (maxed && RPM <= maxspinUp.x)
                    {
                        maxed = false;
                    }
                }
                else
                {
                    idleState = EngineIdleState.loop;
                }
            }

            RPMUpdate(false);
        }

        //stop
        if(engineState == EngineState.stop)
        {
            if (loaded)
            {
                loaded = false;
            }
            if (RPM > 0f)
            {
                // The car's remaining share of stopSpeed is the weight toward 0: at half the entry
                // speed RPM moves halfway to 0 each frame. In game outside pit mode RPMUpdate
                // raises RPM back to the in-game floor.
                RPM = Mathf.Lerp(RPM ,0f, GameMode.Instance.car.BodySpeed() / stopSpeed);
                RPMUpdate(true);
            }
            else
             {
                 // Reaching 0 switches to unknown, which stops the source; Update then only keeps
                 // both sources stopped.
                 SwitchEngineState(EngineState.unknown); 
             }
        }
        //PitOut
        if (engineState == EngineState.pitOut)
        {
            if (!Player && !CheckCurrentLoop())
            {
                currentLoop = GetCurrentLoop();
            }
            _pitOutDelay += Time.deltaTime;
            // During the first half of pitOutDelay the boost fades: lerp goes from 1 to 0, so with
            // pitOutDelay 1.5 and pitOutSpinUp 2, at 0.375 s RPMSpeed is 1.5 times its original
            // and the mixer gain is pitOutdB/2 above it.
            if (_pitOutDelay < pitOutDelay / 2)
            {
                float lerp = 1- _pitOutDelay / (pitOutDelay / 2);
                RPMSpeed = Mathf.Lerp(origRPMSpeed, origRPMSpeed * pitOutSpinUp, lerp);

                mixer.SetFloat("PlayerEngineVol", Mathf.Lerp(origPlayerVol, origPlayerVol + pitOutdB, lerp));
            }
            if (_pitOutDelay >= pitOutDelay)
            {
                currentLoop = GetCurrentLoop();
                // Switching from pitOut to RPM restores RPMSpeed and the mixer gain; the rest of
                // this block still runs this frame.
                SwitchEngineState(EngineState.RPM);
            }
            if (!loaded)
            {
                loaded = true;
            }
            if (GetCurrentLoopID() < engineLoops.Length - 1)
            {
                // RPM climbs at _RPMSpeed, which this block does not change; RPMSpeed only reaches
                // it through Speed() called without an argument.
                RPM += Time.deltaTime * _RPMSpeed;
            }
            RPMUpdate(true);
        }
    }

    void RPMUpdate(bool clamped = true)
    {
        if (engineState == EngineState.unknown) return;

        // The clip is chosen before any clamping, so it reflects the loaded flag as set by the
        // state block this frame.
        _clip = loaded ? currentLoop.clipOn : currentLoop.clipOff;
        if (source.clip != _clip)
        {
            source.clip = _clip;
        }
        source.loop = true;
        // In game, in intro and in the menu, outside pit mode, RPM never sits below the
        // minInGameGearShift loop's lower bound plus one.
        if ((GameMode.Instance && !pitMode && 
            (GameMode.Instance.state == GameMode.eState.ingame || GameMode.Instance.state == GameMode.eState.intro))
            || menu)
        {
            if (RPM < engineLoops[minInGameGearShift].RPMRange.x)
            {
                RPM = engineLoops[minInGameGearShift].RPMRange.x + 1;
            }
        }
       
        if (RPM > engineLoops[engineLoops.Length - 1].RPMRange.y)
        {
            RPM = engineLoops[engineLoops.Length - 1].RPMRange.y;
        }
        if (RPM < 0)
        {
            RPM = 0f;
        }
        // Pitch and volume follow RPM's position in the current loop's band, not the absolute RPM,
        // so each loop covers its own range of pitches.
        source.pitch = VectorExtension.RemapValue(RPM, currentLoop.RPMRange, currentLoop.pitchRange, true);
        source.volume = VectorExtension.RemapValue(RPM, currentLoop.RPMRange, currentLoop.volumeRange, true) * mainVolume;

        // The player also layers the idle loop's unloaded clip, driven by the same RPM against the
        // idle loop's own ranges.
        if (Player && idleSource != null)
        {
            if (idleSource.clip != idleEngine.clipOff)
            {
                idleSource.clip = idleEngine.clipOff;
            }
            idleSource.pitch = VectorExtension.RemapValue(RPM, idleEngine.RPMRange, idleEngine.pitchRange, true);
            idleSource.volume = VectorExtension.RemapValue(RPM, idleEngine.RPMRange, idleEngine.volumeRange, true);
            if (!idleSource.isPlaying)
            {
                idleSource.Play();
            }
        }

        // These clamps run after pitch and volume were set, so the RPM limits take effect next
        // frame while the spin-up offsets apply now. Volume is squared before the offset is added,
        // so 0.6 becomes 0.36 plus the offset.
        if (engineState == EngineState.idle || engineState == EngineState.donut)
        {
            if (RPM < engineLoops[minGearShift].RPMRange.x)
            {
                RPM = engineLoops[minGearShift].RPMRange.x + 1;
            }
            if (RPM > maxspinUp.y)
            {
                RPM = maxspinUp.y;
            }
            if (_RPMSpinUpPitch > RPMSpinUpPitch)
            {
                _RPMSpinUpPitch = RPMSpinUpPitch;
            }
            if (_RPMSpinUpPitch < 0)
            {
                _RPMSpinUpPitch = 0;
            }
            if (_RPMSpinUpVOl > RPMSpinUpVol)
            {
                _RPMSpinUpVOl = RPMSpinUpVol;
            }
            if (_RPMSpinUpVOl < 0)
            {
                _RPMSpinUpVOl = 0;
            }
            source.pitch += _RPMSpinUpPitch;
            source.volume = source.volume * source.volume + _RPMSpinUpVOl;
        }
        if (pitMode)
        {
            idleSource.volume = 2f;
            source.volume = 2f;
        }
        if (!source.isPlaying) {
            source.Play();
        }
    }

    public void EngineCollision()
    {
        // Collisions are ignored while stopped, idle or silent; every other state, including donut
        // and pit-out, switches to coll.
        if (engineState != EngineState.unknown && engineState != EngineState.stop && engineState != EngineState.idle)
            SwitchEngineState(EngineState.coll);
    }

    void SetRPM(bool next = true)
    {
        // next=true steps to the adjacent loop in the direction lastEngineState implies;
        // next=false keeps the loop. In both cases RPM drops to that loop's lower bound.
        if (next)
        {
            nextLoop = GetNextLoop();
        }
        else
        {
            nextLoop = currentLoop;
        }
        RPM = nextLoop.RPMRange.x;
        if (next)
        {
            currentLoop = nextLoop;
        }
        
    }
    /// <summary>
    /// Raises RPM to the in-game floor and, by default, re-picks the loop from RPM and refreshes
    /// the sources at once.
    /// </summary>
    public void SetRPMGear(bool updateRPM = true)
    {
        if (RPM < engineLoops[minInGameGearShift].RPMRange.x)
        {
            RPM = engineLoops[minInGameGearShift].RPMRange.x + 1;
        }
        if (updateRPM)
        {
            currentLoop = GetCurrentLoop();
            RPMUpdate(true);
        }
    }


    float GetSplineAngle(float Offset = 0f)
    {
        float result = 0f;
        // The spline comes from a static on SplineCar while the distance comes from this car's
        // splineCar.
        FluffyUnderware.Curvy.CurvySpline spline = SplineCar.spline;
        var carDistance = splineCar.GetSplineDistance();
        var distance = carDistance + Offset;
        // Only one wrap is applied: with length 1000, car at 980 and offset 50 the sample is taken
        // at 30.
        if (distance > spline.Length)
            distance -= spline.Length;
        float tf = spline.DistanceToTF(distance);
        // Returns the Euler yaw of the spline orientation, which lies between 0 and 360 degrees.
        Vector3 rot = spline.GetOrientationFast(tf).eulerAngles;
        result = rot.y;
        return result;
    }

    

    /// <summary>
    /// A positive argument overrides the slow rate; otherwise the inspector value is used.
    /// shiftState is set directly, so no RPM reset or load switch happens.
    /// </summary>
    public void Slow(float s = -1)
    {
        if (s > 0)
        {
            _RPMSlow = s;
        }
        else
        {
            _RPMSlow = RPMSlow;
        }
        SwitchEngineState(EngineState.slow);
        shiftState = ShiftState.shiftOut;
    }

    /// <summary>
    /// A positive argument becomes the climb rate until the next Speed call; otherwise RPMSpeed is
    /// copied. shiftState is set directly, bypassing SwitchShift.
    /// </summary>
    public void Speed(float s = -1)
    {
        if (s > 0)
        {
            _RPMSpeed = s;
        }
        else
        {
            _RPMSpeed = RPMSpeed;
        }
        SwitchEngineState(EngineState.RPM);
        shiftState = ShiftState.shiftOut;
    }

    /// <summary>
    /// Returns the loop after currentLoop when the last remembered state was RPM, or the one before
    /// it after slow or with last=true, staying at the end loops. Returns null if currentLoop is
    /// not in the array or neither condition holds.
    /// </summary>
    EngineLoop GetNextLoop(bool last = false)
    {
        EngineLoop loop = null;
        for(int i = 0; i < engineLoops.Length; i++)
        {
            if (engineLoops[i] == currentLoop)
            {
                if (lastEngineState == EngineState.RPM && !last)
                {
                    if (i + 1 < engineLoops.Length)
                    {
                        loop = engineLoops[i + 1];
                    }
                    else
                    {
                        loop = engineLoops[engineLoops.Length - 1];
                    }
                }
                if (lastEngineState == EngineState.slow || last)
                {
                    if (i - 1 >= 0)
                    {
                        loop = engineLoops[i - 1];
                    }
                    else
                    {
                        loop = engineLoops[0];
                    }
                }
                
            }
        }

        return loop;
    }

    EngineLoop GetCurrentLoop()
    {
        EngineLoop loop = null;

        // Outside the whole table RPM maps to the end loops; inside it the last loop whose [x, y)
        // contains RPM wins, so with bands [0, 2000) and [1800, 4000) an RPM of 1900 picks the
        // second. RPM in a gap between bands gives null.
        if (RPM >= engineLoops[engineLoops.Length - 1].RPMRange.y)
        {
            return engineLoops[engineLoops.Length - 1];
        }
        if (RPM < engineLoops[0].RPMRange.x)
        {
            return engineLoops[0];
        }

        for (int i = 0; i < engineLoops.Length; i++)
        {
            if (RPM >= engineLoops[i].RPMRange.x && RPM < engineLoops[i].RPMRange.y)
            {
                loop = engineLoops[i];
            }
        }
        if (loop == null)
        {
            Debug.LogWarning("!No EngineLoop'");
        }

        return loop;
    }

    int GetCurrentLoopID()
    {
        // -20 means currentLoop is not in the array, which makes every gear comparison against
        // minimum gears fail.
        int id = -20;

        for (int i = 0; i < engineLoops.Length; i++)
        {
            if (engineLoops[i] == currentLoop)
            {
                id = i;
            }
        }
        return id;
    }

    /// <summary>
    /// True while RPM is inside the current loop's band or beyond the matching end of the table. At
    /// exactly the top loop's upper bound, the value RPMUpdate clamps to, neither end test passes,
    /// so it returns false.
    /// </summary>
    bool CheckCurrentLoop()
    {
        if (RPM > engineLoops[engineLoops.Length - 1].RPMRange.y && currentLoop == engineLoops[engineLoops.Length - 1])
        {
            return true;
        }
        if (RPM < engineLoops[0].RPMRange.x && currentLoop == engineLoops[0])
        {
            return true;
        }
        if (RPM >= currentLoop.RPMRange.x && RPM < currentLoop.RPMRange.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Entering pit mode runs the idle rev cycle with the in-game floor lifted; leaving starts the
    /// pit-out ramp back to normal driving.
    /// </summary>
    public void SetPitMode(bool value)
    {
        pitMode = value;
        if (value)
        {
            SwitchEngineState(EngineState.idle);
        }
        else
        {
            SwitchEngineState(EngineState.pitOut);
        }
    }

     IEnumerator PitDelay()
    {
        Debug.Log("PitDelay");
        float timer = pitOutDelay / 3;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            float adj = 1 - timer / (pitOutDelay / 2);
            RPMSpeed = Mathf.Lerp(origRPMSpeed, origRPMSpeed * pitOutSpinUp, adj);
            mixer.SetFloat("PlayerEngineVol", Mathf.Lerp(origPlayerVol, origPlayerVol + pitOutdB, adj));
            yield return null;
        }

        timer = pitOutDelay / 3 * 2;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

            pitMode = false;
        mixer.SetFloat("PlayerEngineVol", origPlayerVol);

        RPMSpeed = origRPMSpeed;
        Debug.Log("PitDelay End");
        SwitchEngineState(EngineState.RPM);
    }

    public void Donut(float force)
    {
        SwitchEngineState(EngineState.donut);
        // Done after the switch, which returns early when already in donut, so repeated calls
        // still update the force.
        _donaut = Mathf.Abs(force) - 20f;
    }

    /// <summary>
    /// Runs before Start on first enable, so the source chosen by SetStartRPM is the one Start
    /// reads its volume and pitch from.
    /// </summary>
    void OnEnable()
    {
        SoundManager.pauseMute += PauseMute;
        SetStartRPM();
    }

    private void SetStartRPM()
    {
        if (!GameMode.Instance) return;
        // Enabling in game starts straight in the RPM state at the in-game gear; otherwise the
        // intro source is used and the state is left as it is.
        if (GameMode.Instance.state == GameMode.eState.ingame)
        {
            source = inGameSource;
            SwitchEngineState(EngineState.RPM);
            SetRPMGear();
        }
        else
        {
            source = introSource;
        }
    }

    void OnDisable()
    {
        // Unsubscribing keeps SoundManager's event from calling into a disabled component.
        SoundManager.pauseMute -= PauseMute;
        if(source != null)
        {
            source.Stop();
        }
        if (idleSource != null)
        {
            idleSource.Stop();
        }
    }

    void PauseMute(bool mute)
    {
        // Pausing freezes Update as well as both sources, so the sound resumes from the same RPM
        // and phase.
        paused = mute;
        if (source != null)
        {
            if (mute)
            {
                source.Pause();
            }
            else
            {
                source.UnPause();
            }
        }
        if (idleSource != null)
        {
            if (mute)
            {
                idleSource.Pause();
            }
            else
            {
                idleSource.UnPause();
            }
        }
    }
}
