using System;

/// <summary>
/// Kept by Profile beside the daily reward day and date, which Profile stores itself; it holds no
/// further state, so Load and Save have nothing to read or write.
/// </summary>
[Serializable]
public class DailyRewardData
{
    public void Load()
    {
    }

    public void Save()
    {
    }
}
