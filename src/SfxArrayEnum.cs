/// <summary>
/// Indexes SoundManager.sfxArray, so its order must match that array's clips.
/// </summary>
public enum SfxArrayEnum { Button_01_Cash, TutorialPopUP, Announce_Start, Spot_ClearPiLane, Spot_DamageLow, Spot_FuelLow, Spot_Hit, Spot_PittingCar, Spot_TyreLow }
