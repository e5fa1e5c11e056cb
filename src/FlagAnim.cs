/// <summary>
/// Only wave matters to Flags.SetFlag, which then sets the wave speed.
/// </summary>
public enum FlagAnim { unknown, wave }
