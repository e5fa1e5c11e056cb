/// <summary>
/// The positive-event callback that also passes one text argument.
/// </summary>
public delegate void PositiveEventDelegateString(string text);
