/*
 * Keeps the player's three race objectives and three daily missions and advances their progress
 * each frame, using GameMode's race statistics and one-shot flags that are set on the singleton.
 * Awake splits the inspector list into a mission pool and a daily pool. SkipObjective draws
 * replacements from those pools, avoiding the current types and the recent ones in the static
 * lastTypes. Update runs every objective through UpdateObjective, and only then stores this
 * frame's hit count and game-over reasons and clears the tuning deltas, which the next frame
 * compares against. Replacing an objective or earning a crate from it rerolls it; buying one fills
 * its progress.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Objectives : MonoBehaviour
{
    public delegate void MissiomProgressTutorial();

    // states
    [HideInInspector]
    public Objective easy;
    [HideInInspector]
    public Objective medium;
    [HideInInspector]
    public Objective hard;

    /// <summary>
    /// Daily missions. All three must exist before DailyMissionCompleted or UpdateDailyMissions is
    /// used, since both dereference them without a null check.
    /// </summary>
    [HideInInspector]
    public Objective dailyMission1;
    [HideInInspector]
    public Objective dailyMission2;
    [HideInInspector]
    public Objective dailyMission3;

    /// <summary>
    /// Templates for the objective types. Awake copies references from here into dailyPool and
    /// missionPool, so the same Objective can sit in both when inDailyMission is set and
    /// onlyDailyMission is not.
    /// </summary>
    [Space(8)]
    public List<Objective> pool;
    private List<Objective> dailyPool;
    private List<Objective> missionPool;

    // states for ingame objectives
    [HideInInspector]
    public bool crateOpened;
    /// <summary>
    /// These action flags are raised when the matching action happens and are consumed by the
    /// second switch in UpdateObjective, which credits one step and sets the flag back to false.
    /// </summary>
    [HideInInspector]
    public bool infinite;
    [HideInInspector]
    public bool mission;
    [HideInInspector]
    public bool missionCompleted;
    [HideInInspector]
    public bool cardWatched;
    [HideInInspector]
    public bool getedPilotPieces;
    [HideInInspector]
    public bool gettedPiantjobPieces;
    [HideInInspector]
    public bool spendDollar;
    [HideInInspector]
    public bool watchedGlobalLeaderboard;
    [HideInInspector]
    public bool watchedCurrentEventLeaderboard;
    [HideInInspector]
    public bool watchedLastEventLeaderboard;
    [HideInInspector]
    public bool dailyRewardRedeemed;

    // missionObjective
    public int dailyMissionReplayeTimeInHour = 6;
    /// <summary>
    /// True from the frame an accident near the player is detected until it ends. The
    /// avoidXaccidents case uses the change back to false to decide whether the accident was
    /// avoided, and Init and ResetStates clear it so a new race never starts mid-accident.
    /// </summary>
    [HideInInspector]
    public bool inAccidentCollider;
    /// <summary>
    /// Game-over reasons as they stood at the end of the previous frame. The fuel, tire and crash
    /// cases count an event only on the frame gameOverReasonTemp differs from
    /// lastGameoverReasonTemp, so a reason that stays set is counted once.
    /// </summary>
    private GameMode.eGameOverReason lastGameoverReason;
    private GameMode.eGameOverReason lastGameoverReasonTemp;
    /// <summary>
    /// Types of recently issued objectives, shared by every instance. SkipObjective keeps this list
    /// to at most five entries and never reissues a type that is in it.
    /// </summary>
    public static List<eObjective> lastTypes = new List<eObjective>();

    //the tutorials
    [HideInInspector]
    public static MissiomProgressTutorial missionProgressTutorial;

    /// <summary>
    /// Hit count at the end of the previous frame; noCollision objectives compare against it to
    /// detect a new hit.
    /// </summary>
    int lastHits;

    static Objectives instance = null;


    public static Objectives Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// True only when all three daily missions report completed.
    /// </summary>
    public bool DailyMissionCompleted
    {
        get { return dailyMission1.completed && dailyMission2.completed && dailyMission3.completed; }
    }
    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy. The pool
    /// split below still runs on every instance.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            DestroyImmediate(gameObject);
        }

        dailyPool = new List<Objective>();
        missionPool = new List<Objective>();

        // Three lap- and record-based types are dropped here, so they never reach either pool.
        // Every other template goes to dailyPool when inDailyMission is set, and to missionPool
        // unless onlyDailyMission is set.
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].type == eObjective.runoutoffuelintheXthlap ||
                pool[i].type == eObjective.wearouttiresinXthlap || 
                pool[i].type == eObjective.beatrecord)
                continue;

            if (pool[i].inDailyMission)
                dailyPool.Add(pool[i]);

            if (!pool[i].onlyDailyMission)
                missionPool.Add(pool[i]);
        }
    }

    /// <summary>
    /// Replaces the three race objectives with fixed starter ones: one avoided accident, 5000 yards
    /// and one pit stop. It resets the recent-type history to exactly those three types and saves
    /// the profile. Each name comes from GetDescription after type, target and format have been
    /// assigned.
    /// </summary>
    public void CreatTutorialMissions()
    {
        lastTypes.Clear();

        easy = new Objective
        {
            type = eObjective.avoidXaccidents,
            difficulty = eObjectiveDifficulty.easy,
            target = 1f,
            format = "Avoid {0} accident"
        };
        easy.name = easy.GetDescription();
        lastTypes.Add(easy.type);

        medium = new Objective
        {
            type = eObjective.distance,
            difficulty = eObjectiveDifficulty.medium,
            target = 5000,
            format = "Drive {0} yards"
        };
        medium.name = medium.GetDescription();
        lastTypes.Add(medium.type);

        hard = new Objective
        {
            type = eObjective.usepitlane,
            difficulty = eObjectiveDifficulty.hard,
            target = 1f,
            format = "Make {0} Pit-stop"
        };
        hard.name = hard.GetDescription();
        lastTypes.Add(hard.type);

        SetupManager.Instance.SaveProfile();
    }

    /// <summary>
    /// Called at race start: clears the accident latch and zeroes unfinished per-race objectives.
    /// </summary>
    public void Init()
    {
        inAccidentCollider = false;

        ResetSingleRaceObjectives();
    }

    /// <summary>
    /// Clears every action flag and the accident latch, so actions taken before this call are not
    /// credited to any objective.
    /// </summary>
    public void ResetStates()
    {
        crateOpened = false;
        infinite = false;
        mission = false;
        missionCompleted = false;
        cardWatched = false;
        getedPilotPieces = false;
        gettedPiantjobPieces = false;
        spendDollar = false;
        watchedGlobalLeaderboard = false;
        watchedCurrentEventLeaderboard = false;
        watchedLastEventLeaderboard = false;
        dailyRewardRedeemed = false;
        inAccidentCollider = false;
    }

    public void UpdateDailyMissions()
    {
        UpdateObjective(dailyMission1);
        UpdateObjective(dailyMission2);
        UpdateObjective(dailyMission3);
    }

    public void Update()
    {
        // Race objectives advance only in mission mode. Daily missions advance only once tutorial
        // step 7 is done; the length check keeps a shorter tutorials array from being indexed out
        // of range.
        if (GameMode.gameMode == eGameMode.eGM_Mission)
        {
            UpdateObjective(easy);
            UpdateObjective(medium);
            UpdateObjective(hard);
        }

        if (Profile.Instance.tutorials.Length > 7
            && Profile.Instance.tutorials[7])
        {
            UpdateDailyMissions();
        }

        // Only after every objective has seen this frame's hits.
        if (GameMode.Instance != null)
            lastHits = GameMode.Instance.raceStats.hits;

        // This block runs after all objectives have read this frame's tuning deltas and game-over
        // reasons. Clearing the deltas earlier would hide pit work from the repair, refuel and
        // tire cases. Storing the reasons earlier would hide every game-over change from the edge
        // checks.
        if (GameMode.Instance && GameMode.Instance.isActiveAndEnabled)
        {
            GameMode.Instance.tuning.ResetDeltas();
            lastGameoverReason = GameMode.Instance.gameOverReason;
            lastGameoverReasonTemp = GameMode.Instance.gameOverReasonTemp;
        }

    }

    /// <summary>
    /// Advances one objective for this frame. Objectives not marked onlyInPit are frozen while the
    /// car is in the pit. Everything, flags included, waits while a GameMode exists but is not in
    /// the ingame state. With no GameMode, as outside a race, only the flag-based switch below does
    /// anything. The first switch handles only unfinished ingame objectives.
    /// </summary>
    void UpdateObjective(Objective obj)
    {

        if (!obj.onlyInPit)
        {
            if (GameMode.Instance && GameMode.Instance.carcontrol.GetPit())
            {
                return;
            }
        }

        if (GameMode.Instance != null)
        {
            if (GameMode.Instance.state != GameMode.eState.ingame)
            {
                return;
            }
        }

        if (obj.ingame && GameMode.Instance != null && GameMode.Instance.isActiveAndEnabled && !obj.completed)
        {
            switch (obj.type)
            {
                // Counter-based cases keep the cumulative race stat seen last frame in obj.counter
                // and add only the increase. For example, a counter of 3 and 5 overtakes gives
                // UpdateProgress(2), and the counter becomes 5. When the stat falls, as after a
                // new race resets it, nothing is added and the counter just resyncs.
                case eObjective.overtake:

                    if (obj.counter < GameMode.Instance.raceStats.overtakes)
                        obj.UpdateProgress(GameMode.Instance.raceStats.overtakes - obj.counter);

                    obj.counter = GameMode.Instance.raceStats.overtakes;
                    break;

                case eObjective.nearmiss:

                    if (obj.counter < GameMode.Instance.raceStats.nearmiss)
                        obj.UpdateProgress(GameMode.Instance.raceStats.nearmiss - obj.counter);

                    obj.counter = GameMode.Instance.raceStats.nearmiss;
                    break;

                case eObjective.distance:

                    // YardDistanceDelta is already the distance covered since the last frame, so
                    // it is added directly, without a counter.
                    obj.UpdateProgress(GameMode.Instance.raceStats.YardDistanceDelta);
                    break;

                case eObjective.usepitlane:

                    if (obj.counter < GameMode.Instance.raceStats.pit_lane_used)
                        obj.UpdateProgress(GameMode.Instance.raceStats.pit_lane_used - obj.counter);

                    obj.counter = GameMode.Instance.raceStats.pit_lane_used;
                    break;

                case eObjective.repairpercent:

                    // Pit percentages count only while pit mode is on. The delta is scaled by 100,
                    // so a repairDelta of 0.25 this frame adds 25.
                    if (!GameMode.Instance.carcontrol.GetPitmode())
                        obj.UpdateProgress(0);
                    else
                        obj.UpdateProgress(GameMode.Instance.tuning.repairDelta * 100);
                    break;

                case eObjective.refuelpercent:

                    if (!GameMode.Instance.carcontrol.GetPitmode())
                        obj.UpdateProgress(0);
                    else
                        obj.UpdateProgress(GameMode.Instance.tuning.refuelDelta * 100);
                    break;

                case eObjective.fixtirespercent:

                    if (!GameMode.Instance.carcontrol.GetPitmode())
                        obj.UpdateProgress(0);
                    else
                        obj.UpdateProgress(GameMode.Instance.tuning.tirechangeDelta * 100);
                    break;

                case eObjective.driveXyardswithlessthenYhealth:

                    // Passes the current damageState together with this frame's distance to
                    // UpdateProgressLess.
                    obj.UpdateProgressLess(GameMode.Instance.tuning.damageState, GameMode.Instance.raceStats.YardDistanceDelta);
                    break;

                case eObjective.runoutoffuelXtimes:

                    // Adds 1 only on the frame the temporary game-over reason changes to Gas.
                    // Later frames with the same reason compare equal to lastGameoverReasonTemp
                    // and add 0.
                    if (GameMode.Instance.gameOverReasonTemp != lastGameoverReasonTemp && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Gas)
                        obj.UpdateProgress(1);
                    else
                        obj.UpdateProgress(0);

                    break;

                case eObjective.wearouttiresXtimes:

                    if (GameMode.Instance.gameOverReasonTemp != lastGameoverReasonTemp && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Tire)
                        obj.UpdateProgress(1);
                    else
                        obj.UpdateProgress(0);
                    break;

                case eObjective.avoidXaccidents:

                    // The latch sets when an accident is under way and a closest accident car is
                    // known. When the accident ends, it counts as avoided only if the accident
                    // collider recorded no hp change. In that case the code marks the accident
                    // tutorial step done, adds one and steps three achievements. An accident that
                    // changed hp just clears the latch.
                    if (!inAccidentCollider && GameMode.Instance.GetAccidentHeppening() && GameMode.Instance.closestAccidentCar)
                    {
                        inAccidentCollider = true;
                    }

                    if (inAccidentCollider && !GameMode.Instance.GetAccidentHeppening())
                    {
                        inAccidentCollider = false;

                        if (GameMode.Instance.AccidentCollider.hpChange == 0)
                        {
                            Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_Accident] = true;
                            obj.UpdateProgress(1f);

                            SocialManager.Instance.AchievementSetActualStep("Watch Out!", 1);
                            SocialManager.Instance.AchievementSetActualStep("That Was Close!", 1);
                            SocialManager.Instance.AchievementSetActualStep("You've Got An Eye For This!", 1);
                        }
                    }

                    break;

                case eObjective.crashinXthlap:

                    // Gives UpdateProgress the current lap, with 1 on the frame the reason first
                    // becomes Piston and 0 otherwise.
                    obj.UpdateProgress(GameMode.Instance.lap, GameMode.Instance.gameOverReasonTemp != lastGameoverReasonTemp && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Piston ? 1 : 0);
                    break;

                case eObjective.donttakedamageintheXthlap:

                    // Here obj.counter holds last frame's damageState. Any drop in it during lap
                    // circumstance fails the objective; otherwise the number of completed laps,
                    // lap - 1, is reported with 1.
                    if (GameMode.Instance.lap == obj.circumstance && obj.counter > GameMode.Instance.tuning.damageState)
                        obj.failed = true;
                    else
                        obj.UpdateProgress(GameMode.Instance.lap - 1, 1);

                    obj.counter = GameMode.Instance.tuning.damageState;
                    break;

                case eObjective.wearouttiresinXthlap:

                    obj.UpdateProgress(GameMode.Instance.lap - 1, (GameMode.Instance.gameOverReasonTemp != lastGameoverReasonTemp && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Tire) ? 1 : 0);
                    break;

                case eObjective.dontrepaircarinpit:

                    // Any repair while fewer than circumstance laps are complete fails the
                    // objective. With circumstance 3, repairing on lap 3 (two laps done) fails,
                    // while repairing on lap 4 does not. The refuel and tire cases below follow
                    // the same rule.
                    if (GameMode.Instance.tuning.repairDelta > 0 && GameMode.Instance.lap - 1 < obj.circumstance)
                        obj.failed = true;
                    else
                        obj.UpdateProgress(GameMode.Instance.lap - 1, 1);
                    break;

                case eObjective.dontrefuelcarinpit:

                    if (GameMode.Instance.tuning.refuelDelta > 0 && GameMode.Instance.lap - 1 < obj.circumstance)
                        obj.failed = true;
                    else
                        obj.UpdateProgress(GameMode.Instance.lap - 1, 1);
                    break;

                case eObjective.dontchangetiresinpit:

                    if (GameMode.Instance.tuning.tirechangeDelta > 0 && GameMode.Instance.lap - 1 < obj.circumstance)
                        obj.failed = true;
                    else
                        obj.UpdateProgress(GameMode.Instance.lap - 1, 1);
                    break;

                case eObjective.beatrecord:

                    // Reports the whole current distance, not a delta, and only once it exceeds
                    // the stored survival best.
                    if (GameMode.Instance.raceStats.YardDistance > Profile.Instance.survivalBest.YardDistance)
                        obj.UpdateProgress(GameMode.Instance.raceStats.YardDistance);
                    break;

                case eObjective.lanechange:

                    if (obj.counter < GameMode.Instance.raceStats.laneswitches)
                    {
                        obj.UpdateProgress(GameMode.Instance.raceStats.laneswitches - obj.counter);
                    }

                    obj.counter = GameMode.Instance.raceStats.laneswitches;
                    break;

                case eObjective.collectXcoins:

                    if (obj.counter < GameMode.Instance.raceStats.coins)
                        obj.UpdateProgress(GameMode.Instance.raceStats.coins - obj.counter);

                    obj.counter = GameMode.Instance.raceStats.coins;
                    break;

                case eObjective.draftseconds:

                    // Adds frame time while the strongest slipstream effect is above 0.1, so the
                    // target is measured in seconds.
                    if (SlipStreamEffect.bestEffect > 0.1f)
                        obj.UpdateProgress(Time.deltaTime);
                    break;
            }
        }

        // Flag-based cases run whether or not the objective is ingame or completed. Each reports 1
        // when its flag is up and then clears the flag, so an action counts once and is consumed
        // by the first objective of that type updated in the frame. Every case except
        // complateOneMission also saves the profile.
        switch (obj.type)
        {
            case eObjective.open1crate:

                obj.UpdateProgress(crateOpened ? 1 : 0);

                if (crateOpened)
                {
                    crateOpened = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.get1dailyreward:

                obj.UpdateProgress(dailyRewardRedeemed ? 1 : 0);

                if (dailyRewardRedeemed)
                {
                    dailyRewardRedeemed = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.infiniteMode:

                obj.UpdateProgress(infinite ? 1 : 0);

                if (infinite)
                {
                    infinite = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.missionMode:

                obj.UpdateProgress(mission ? 1 : 0);

                if (mission)
                {
                    mission = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.complateOneMission:

                obj.UpdateProgress(missionCompleted ? 1 : 0);

                if (missionCompleted)
                {
                    missionCompleted = false;
                }
                break;
            case eObjective.cardViewing:

                obj.UpdateProgress(cardWatched ? 1 : 0);

                if (cardWatched)
                {
                    cardWatched = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.getPlilotPrice:

                obj.UpdateProgress(getedPilotPieces ? 1 : 0);

                if (getedPilotPieces)
                {
                    getedPilotPieces = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.getPaintPrice:

                obj.UpdateProgress(gettedPiantjobPieces ? 1 : 0);

                if (gettedPiantjobPieces)
                {
                    gettedPiantjobPieces = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.spendSC:

                obj.UpdateProgress(spendDollar ? 1 : 0);

                if (spendDollar)
                {
                    spendDollar = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.watchLastEventRanks:

                obj.UpdateProgress(watchedLastEventLeaderboard ? 1 : 0);

                if (watchedLastEventLeaderboard)
                {
                    watchedLastEventLeaderboard = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.watchCurrentEventRanks:

                obj.UpdateProgress(watchedCurrentEventLeaderboard ? 1 : 0);

                if (watchedCurrentEventLeaderboard)
                {
                    watchedCurrentEventLeaderboard = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
            case eObjective.watchGolobalLeaderboard:

                obj.UpdateProgress(watchedGlobalLeaderboard ? 1 : 0);

                if (watchedGlobalLeaderboard)
                {
                    watchedGlobalLeaderboard = false;

                    SetupManager.Instance.SaveProfile();
                }
                break;
        }

        // For noCollision objectives, a new hit since the last frame zeroes progress unless the
        // objective is already completed and not failed.
        if (GameMode.Instance != null && obj.noCollision && GameMode.Instance.raceStats.hits > lastHits)
        {
            if (!obj.completed || obj.failed)
                obj.progress = 0;
        }
    }

    /// <summary>
    /// Rerolls the objective of the given difficulty. A race reroll draws uniformly from
    /// missionPool entries whose type matches none of the three current objectives and nothing in
    /// lastTypes. This needs easy, medium and hard to exist and that filtered set to be non-empty.
    /// The new objective is built from the chosen template, the difficulty and the card share.
    /// </summary>
    public void SkipObjective(eObjectiveDifficulty difficulty)
    {
        List<Objective> availables = new List<Objective>();

        for (int i = 0; i < missionPool.Count; i++)
        {
            if (missionPool[i].type == easy.type ||
                missionPool[i].type == medium.type ||
                missionPool[i].type == hard.type)
                continue;

            if (lastTypes.Contains(missionPool[i].type))
                continue;

            availables.Add(missionPool[i]);
        }

        // Share of cards collected, e.g. 30 of 120 gives 0.25. The casts avoid integer division;
        // before the card tables are loaded (a new profile) the share is 0.
        float cardRate = TuningManager.CardCount > 0 ? (float)(TuningManager.CollectedCardCount) / (float)TuningManager.CardCount : 0f;

        switch (difficulty)
        {
            case eObjectiveDifficulty.easy:
                easy = new Objective(availables[UnityEngine.Random.Range(0, availables.Count)], difficulty, cardRate);
                lastTypes.Add(easy.type);
                break;
            case eObjectiveDifficulty.medium:
                medium = new Objective(availables[UnityEngine.Random.Range(0, availables.Count)], difficulty, cardRate);
                lastTypes.Add(medium.type);
                break;
            case eObjectiveDifficulty.hard:
                hard = new Objective(availables[UnityEngine.Random.Range(0, availables.Count)], difficulty, cardRate);
                lastTypes.Add(hard.type);
                break;
            case eObjectiveDifficulty.daily:

                // Integer Random.Range excludes its upper bound, so the reward kind is one of the
                // first six enum values. The amount is 2–3 for monsterTicket, 2000–9000 in steps
                // of 1000 for Sc, 5–9 for Hc, always 3 for fragment, 3–5 for fuel and 1 for chips.
                Profile.Instance.dailyMisssionsReward = (DailyMisssionsReward)UnityEngine.Random.Range(0, 6);
                Profile.Instance.dailyMisssionsRewardCount = 1;

                switch (Profile.Instance.dailyMisssionsReward)
                {
                    case DailyMisssionsReward.monsterTicket:
                        Profile.Instance.dailyMisssionsRewardCount = UnityEngine.Random.Range(2, 4);
                        break;
                    case DailyMisssionsReward.Sc:
                        Profile.Instance.dailyMisssionsRewardCount = UnityEngine.Random.Range(2, 10) * 1000;
                        break;
                    case DailyMisssionsReward.Hc:
                        Profile.Instance.dailyMisssionsRewardCount = UnityEngine.Random.Range(5, 10);
                        break;
                    case DailyMisssionsReward.fragment:
                        Profile.Instance.dailyMisssionsRewardCount = UnityEngine.Random.Range(3, 4);
                        break;
                    case DailyMisssionsReward.fuel:
                        Profile.Instance.dailyMisssionsRewardCount = UnityEngine.Random.Range(3, 6);
                        break;
                    case DailyMisssionsReward.chips:
                        Profile.Instance.dailyMisssionsRewardCount = 1;
                        break;
                }

                // Draws three different entries from a copy, so dailyPool itself is left
                // unchanged. Each pick is removed before the next one, so dailyPool needs at least
                // three entries. Daily missions get a card share of 0 and are not added to
                // lastTypes.
                List<Objective> currentPool = new List<Objective>(dailyPool);

                int index = UnityEngine.Random.Range(0, currentPool.Count);
                dailyMission1 = new Objective(currentPool[index], eObjectiveDifficulty.daily, 0);
                currentPool.RemoveAt(index);

                index = UnityEngine.Random.Range(0, currentPool.Count);
                dailyMission2 = new Objective(currentPool[index], eObjectiveDifficulty.daily, 0);
                currentPool.RemoveAt(index);

                index = UnityEngine.Random.Range(0, currentPool.Count);
                dailyMission3 = new Objective(currentPool[index], eObjectiveDifficulty.daily, 0);

                break;
        }

        // Each call adds at most one type, so removing one here holds the list at five at most.
        // For example, six types after an add drop back to five by discarding the oldest.
        if (lastTypes.Count > 5)
            lastTypes.RemoveAt(0);
    }

    /// <summary>
    /// Same as SkipObjective, with no cost.
    /// </summary>
    public void NewObjective(eObjectiveDifficulty difficulty)
    {
        SkipObjective(difficulty);
    }

    /// <summary>
    /// Rerolls only if SpendSc succeeds for the given price, and returns whether it did.
    /// </summary>
    public bool ReplaceObjective(eObjectiveDifficulty difficulty, int prize)
    {
        if (Profile.Instance.SpendSc(prize, true))
        {
            SkipObjective(difficulty);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Spends gold and sets progress to target for easy, medium or hard; the switch handles only
    /// those three.
    /// </summary>
    public bool BuyObjective(eObjectiveDifficulty difficulty, int prize)
    {
        if (Profile.Instance.SpendGold(prize, true))
        {
            switch (difficulty)
            {
                case eObjectiveDifficulty.easy:
                    easy.progress = easy.target;
                    break;
                case eObjectiveDifficulty.medium:
                    medium.progress = medium.target;
                    break;
                case eObjectiveDifficulty.hard:
                    hard.progress = hard.target;
                    break;
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Claims the crate tier matching the difficulty only when that crate slot is empty. It marks
    /// the slot filled, starts its timer at the current server time (1, 2 or 4 hours for easy,
    /// medium and hard) and rerolls the objective. If the slot is occupied, a popup is shown with
    /// the crate colour and nothing else changes. The daily difficulty always returns false.
    /// </summary>
    public bool GetCrateFromObjective(eObjectiveDifficulty difficulty)
    {

        switch (difficulty)
        {
            case eObjectiveDifficulty.easy:

                if (TuningManager.Instance.lowCrate.crateEmpty)
                {
                    TuningManager.Instance.lowCrate.crateEmpty = false;
                    TuningManager.Instance.lowCrate.startTime = SetupManager.ServerTime.Ticks;
                    TuningManager.Instance.lowCrate.Timer = new TimeSpan(1, 0, 0);

                    SkipObjective(difficulty);
                    return true;
                }
                else
                {
                    ShowPopup("Grey");
                }

                break;
            case eObjectiveDifficulty.medium:

                if (TuningManager.Instance.mediumCrate.crateEmpty)
                {
                    TuningManager.Instance.mediumCrate.crateEmpty = false;
                    TuningManager.Instance.mediumCrate.startTime = SetupManager.ServerTime.Ticks;
                    TuningManager.Instance.mediumCrate.Timer = new TimeSpan(2, 0, 0);

                    SkipObjective(difficulty);
                    return true;
                }
                else
                {
                    ShowPopup("Red");
                }

                break;
            case eObjectiveDifficulty.hard:

                if (TuningManager.Instance.heavyCrate.crateEmpty)
                {
                    TuningManager.Instance.heavyCrate.crateEmpty = false;
                    TuningManager.Instance.heavyCrate.startTime = SetupManager.ServerTime.Ticks;
                    TuningManager.Instance.heavyCrate.Timer = new TimeSpan(4, 0, 0);

                    SkipObjective(difficulty);
                    return true;
                }
                else
                {
                    ShowPopup("Gold");
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Shows a one-button popup with fixed text keys, passing the crate colour through as the popup
    /// type.
    /// </summary>
    private void ShowPopup(string type)
    {
        CanvasManager.Instance.CreatePopupCanvas("Popup::Title_27", "Popup::Message_30", "Button::Ok", null, null, false, true, type, false);
    }

    /// <summary>
    /// Zeroes progress and clears failure on unfinished objectives flagged resetOnNewGame;
    /// completed objectives keep their state. The null checks cover the time before any objective
    /// exists.
    /// </summary>
    public void ResetSingleRaceObjectives()
    {
        if (easy != null && !easy.completed && easy.resetOnNewGame)
        {
            easy.progress = 0;
            easy.failed = false;
        }

        if (medium != null && !medium.completed && medium.resetOnNewGame)
        {
            medium.progress = 0;
            medium.failed = false;
        }

        if (hard != null && !hard.completed && hard.resetOnNewGame)
        {
            hard.progress = 0;
            hard.failed = false;
        }
    }
}
