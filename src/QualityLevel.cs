/// <summary>
/// Global, so it is found before UnityEngine's QualityLevel. Also the QualitySettings index.
/// </summary>
public enum QualityLevel { Low, Medium, High, VeryHigh }
