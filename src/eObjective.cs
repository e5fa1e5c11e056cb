/// <summary>
/// Saved by name in objective strings and by number in lastMissionTypes. MAX marks an unset objective.
/// </summary>
public enum eObjective
{
    overtake, nearmiss, distance, usepitlane, runoutoffuelXtimes, wearouttiresXtimes, collectXcoins, avoidXaccidents,
    lanechange, draftseconds, repairpercent, refuelpercent, fixtirespercent, driveXyardswithlessthenYhealth, crashinXthlap,
    donttakedamageintheXthlap, runoutoffuelintheXthlap, wearouttiresinXthlap, dontrepaircarinpit, dontrefuelcarinpit,
    dontchangetiresinpit, open1crate, get1dailyreward, beatrecord, infiniteMode, missionMode, complateOneMission, cardViewing,
    getPlilotPrice, getPaintPrice, spendSC, watchLastEventRanks, watchCurrentEventRanks, watchGolobalLeaderboard,
    MAX
}
