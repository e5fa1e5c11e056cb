/// <summary>
/// Whether a save succeeded, with error text that defaults to null.
/// </summary>
public class SaveResult
{
    public bool success;
    public string error;

    public SaveResult(bool success, string error = null)
    {
        this.success = success;
        this.error = error;
    }
}
