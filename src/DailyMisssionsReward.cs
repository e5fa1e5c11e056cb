/// <summary>
/// Daily mission reward kinds: those of DailyRewardType, plus monsterTicket and chips.
/// </summary>
public enum DailyMisssionsReward { monsterTicket, Sc, Hc, fragment, fuel, chips }
