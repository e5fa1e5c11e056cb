/// <summary>
/// Tells whether something happens on enter, on exit, or on both.
/// </summary>
public enum StateAction { onEnter, onExit, onBoth }
