/// <summary>
/// loop is the default, so the RPM tremolo of a new engine starts in its loop phase.
/// </summary>
public enum EngineIdleState { loop, spinUp, idle }
