/// <summary>
/// A callback taking no arguments and returning nothing, for negative events.
/// </summary>
public delegate void NegativeEventDelegate();
