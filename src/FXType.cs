/// <summary>
/// Crash effect kinds; each value indexes CrashManager.fxPrefabs and keys its pools.
/// </summary>
public enum FXType { spark, fire, sparkFire }
