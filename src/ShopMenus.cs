/// <summary>
/// The shop page index: gold and offers, cash, card packs, then fuel, fragments and tickets.
/// </summary>
public enum ShopMenus { Gold, Cash, Packs, Items }
