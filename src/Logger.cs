using UnityEngine;

/// <summary>
/// Global, so it is found before UnityEngine's Logger. Writes through Debug.
/// </summary>
public static class Logger
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
