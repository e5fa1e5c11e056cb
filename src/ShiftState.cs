/// <summary>
/// Three shift states; shift is 0, shiftIN 1 and shiftOut 2.
/// </summary>
public enum ShiftState { shift, shiftIN, shiftOut }
