using UnityEngine;

/// <summary>
/// Gives the shaders the unscaled time (global "_UnscaledTime"), so their animations keep running
/// while the game is paused. Lives across scenes.
/// </summary>
public class ShaderUnScaledTime : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        Shader.SetGlobalFloat("_UnscaledTime", Time.unscaledTime);
    }
}
