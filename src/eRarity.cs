/// <summary>
/// Four rarities, from Common (0) up to Epic (3).
/// </summary>
public enum eRarity { Common, Uncommon, Rare, Epic }
