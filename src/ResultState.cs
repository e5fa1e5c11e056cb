/// <summary>
/// An outcome with two values: Finished (0) and Faulted (1).
/// </summary>
public enum ResultState { Finished, Faulted }
