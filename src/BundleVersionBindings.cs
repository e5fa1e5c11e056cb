/// <summary>
/// The app's version code. SetupManager asks for an update when the config's Version is higher.
/// </summary>
public static class BundleVersionBindings
{
    public static int VersionCode = 1;

    public static int GetVersionCode()
    {
        return VersionCode;
    }
}
