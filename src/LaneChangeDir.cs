/// <summary>
/// Direction of a lane change: one of two sides, left or right.
/// </summary>
public enum LaneChangeDir { left, right }
