/// <summary>
/// Look directions; eLD_Nothing is 0, so a default value means none.
/// </summary>
public enum eLookDirection { eLD_Nothing, eLD_Front, eLD_Side }
