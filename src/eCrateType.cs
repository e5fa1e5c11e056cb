/// <summary>
/// Crate kinds; none comes fourth, so its value is 3, not 0.
/// </summary>
public enum eCrateType { small, medium, large, none, cardpack, cardGame }
