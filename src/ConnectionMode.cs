/// <summary>
/// Stored in PlayerPrefs as an int and cast back, so Guest and Social keep the values 0 and 1.
/// </summary>
public enum ConnectionMode { Guest = 0, Social = 1, Undefined }
