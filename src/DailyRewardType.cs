/// <summary>
/// One count column per type in the dailyRewards table, in this order after the day column.
/// </summary>
public enum DailyRewardType { Sc, Hc, fragment, fuel }
