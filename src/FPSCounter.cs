using UnityEngine;

/// <summary>
/// While enabled, counts frames per second of real time; fps holds the last measured second.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    public float fps;

    private int frames;
    private float since;

    void Update()
    {
        frames++;
        if (Time.unscaledTime - since >= 1f)
        {
            fps = frames / (Time.unscaledTime - since);
            frames = 0;
            since = Time.unscaledTime;
        }
    }
}
