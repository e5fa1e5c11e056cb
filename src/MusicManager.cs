using UnityEngine;

/// <summary>
/// Plays the background music across scenes. The canvas is a debug view shown on request.
/// </summary>
public class MusicManager : MonoBehaviour
{
	public enum MusicType { menu }

	public static MusicManager Instance;

	public AudioSource source;
	/// <summary>
	/// Indexed by MusicType.
	/// </summary>
	public AudioClip[] clips;
	public GameObject canvas;

	[HideInInspector] public MusicType current;

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// The track already playing is left running.
	/// </summary>
	public void PlayMusic(MusicType type)
	{
		AudioClip clip = clips[(int)type];
		current = type;
		if (source.isPlaying && source.clip == clip)
			return;
		source.clip = clip;
		source.loop = true;
		source.Play();
	}

	public void ShowCanvas(bool show)
	{
		canvas.SetActive(show);
	}
}
