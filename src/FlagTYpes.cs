/// <summary>
/// Flag kinds; each value, unknown included, indexes Flags.flags in enum order.
/// </summary>
public enum FlagTYpes { unknown, checker, green, red, yellow }
