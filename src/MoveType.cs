/// <summary>
/// Three kinds of move, with unknown as the default zero value.
/// </summary>
public enum MoveType { unknown, move, delay }
