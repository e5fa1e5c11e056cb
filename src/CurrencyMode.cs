/// <summary>
/// Bit flags: HeaderCanvas shows each currency whose bits are all set in the mode.
/// </summary>
[System.Flags]
public enum CurrencyMode { none = 0, chips = 1, energy = 2, fragment = 4, monsterTicket = 8 }
