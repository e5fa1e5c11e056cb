/// <summary>
/// The pickup types are 0..2: IngameTutorial keeps one bit per pickup type.
/// </summary>
public enum eRewardType { eRT_SC, eRT_Chips, eRT_MonsterTicket, eRT_SC_TrackMission, eRT_Chips_TrackMission, eRT_MonsterTicket_TrackMission }
