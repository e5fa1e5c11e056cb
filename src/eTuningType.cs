/// <summary>
/// Driver is another name for Pilot: driver cards carry Pilot.
/// </summary>
public enum eTuningType { UnKnown, Pilot, Paint, Driver = Pilot }
