/// <summary>
/// Two reward kinds: driver (0) and carpaint (1).
/// </summary>
public enum rewardType { driver, carpaint }
