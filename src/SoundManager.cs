using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the one-shot effects and holds the mixer. The mute flags are static, so the profile can
/// set them before a SoundManager exists; they reach the mixer once one does.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance;

	public static event System.Action<bool> pauseMute;

	public static bool sfxMuted;
	static bool musicMuted;
	static bool masterMuted;

	public AudioMixer mixer;
	public AudioSource sfxSource;
	/// <summary>
	/// Indexed by SfxArrayEnum.
	/// </summary>
	public AudioClip[] sfxArray;
	public AudioClip buttonTap;

	public MusicManager.MusicType getCurrentMusic
	{
		get { return MusicManager.Instance.current; }
	}

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
		ApplyMute();
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// A negative volume keeps the full volume.
	/// </summary>
	public static void Play(SfxArrayEnum sfx, float volume = -1f)
	{
		if (Instance == null)
			return;
		Instance.PlayClip(Instance.sfxArray[(int)sfx], volume < 0f ? 1f : volume);
	}

	public static void PlayButtonTapSound()
	{
		if (Instance != null)
			Instance.PlayClip(Instance.buttonTap, 1f);
	}

	void PlayClip(AudioClip clip, float volume)
	{
		sfxSource.clip = clip;
		sfxSource.volume = volume;
		sfxSource.Play();
	}

	public static void muteSFX(bool mute)
	{
		sfxMuted = mute;
		ApplyMute();
	}

	public static void muteMusic(bool mute)
	{
		musicMuted = mute;
		ApplyMute();
	}

	public static void muteMaster(bool mute)
	{
		masterMuted = mute;
		ApplyMute();
	}

	static void ApplyMute()
	{
		if (Instance == null)
			return;
		Instance.mixer.SetFloat("MasterVolume", masterMuted ? -80f : 0f);
		Instance.mixer.SetFloat("MusicVolume", musicMuted ? -80f : 0f);
		Instance.mixer.SetFloat("SFXVolume", sfxMuted ? -80f : 0f);
	}

	/// <summary>
	/// Tells every listening sound source to pause (true) or carry on (false).
	/// </summary>
	public void OnPauseMute(bool mute)
	{
		if (pauseMute != null)
			pauseMute(mute);
	}
}
