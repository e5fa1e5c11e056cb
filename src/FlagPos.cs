/// <summary>
/// Flag poses; each value indexes Flags.positions, so their orders must match.
/// </summary>
public enum FlagPos { endless, results, wave }
