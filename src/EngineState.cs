/// <summary>
/// Engine states; unknown is 0, so a new field starts as unknown.
/// </summary>
public enum EngineState { unknown, idle, RPM, slow, load, shift, coll, donut, stop, pitOut }
