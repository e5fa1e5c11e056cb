/// <summary>
/// An accident sign's state; RoadSignController uses its name as the animator trigger.
/// </summary>
public enum RoadSignState { green, yellow, red }
