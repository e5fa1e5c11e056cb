/// <summary>
/// A named block of bytes that CloudSave.Save stores under an id.
/// </summary>
public class CloudSaveData
{
    public string name;
    public byte[] data;
}
