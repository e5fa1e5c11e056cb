/// <summary>
/// Currency kinds; None is 0, so a default value means none.
/// </summary>
public enum eCurrency { None, Soft, fragment }
