/// <summary>
/// Kinds of offer; Welcome, the first member, is the default value.
/// </summary>
public enum OfferTypes { Welcome, StarterPack, UltimatePack, Timelimited, Gift }
