/// <summary>
/// The eight skills in BaseTuning order. Disk ends the skill range (loops run Speed..Disk).
/// </summary>
public enum SkillType { Speed, LaneChange, FuelConsumption, TireWear, Health, RefuelSpeed, TireChangeSpeed, RepairSpeed, Disk, All }
