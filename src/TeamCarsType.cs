/// <summary>
/// Three brands; SpawnManager.Paint looks for these names in prefab names.
/// </summary>
public enum TeamCarsType { Chevrolet, Ford, Toyota }
