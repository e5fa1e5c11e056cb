/// <summary>
/// Picks one of five setup categories, with tuning at 0.
/// </summary>
public enum TunningManagerSetupType { tuning, dailyRewards, tracks, pilots, paintjobs }
