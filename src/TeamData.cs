using System;

/// <summary>
/// One team's entry in TuningManager's base values; nothing reads its contents.
/// </summary>
[Serializable]
public class TeamData
{
}
