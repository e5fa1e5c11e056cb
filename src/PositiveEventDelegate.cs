/// <summary>
/// A callback taking no arguments and returning nothing, for positive events.
/// </summary>
public delegate void PositiveEventDelegate();
