/// <summary>
/// Two periods of the day; DAY is 0, so it is the default.
/// </summary>
public enum DayPeriod { DAY, NIGHT }
