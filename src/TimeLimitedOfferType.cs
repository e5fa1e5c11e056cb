/// <summary>
/// Drawn with Random.Range(1, 3) for the single cards and (1, 5) for all four, so 0 is none.
/// </summary>
public enum TimeLimitedOfferType { None, DriverCard, PaintjobCard, DriverCardPack, PaintjobCardPack }
