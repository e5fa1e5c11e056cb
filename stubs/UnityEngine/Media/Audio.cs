// Stand-in for UnityEngine's AudioSource, AudioClip and UnityEngine.Audio's AudioMixer/AudioMixerGroup (engine not
// available here): nothing is heard; play state follows Play/Stop/Pause and the clip's length, mixer values are kept.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object { public float length; }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public AudioMixerGroup outputAudioMixerGroup;
		float playedAt = -1f, pausedAt = -1f;

		// Real time, as audio is not slowed by timeScale; a clip that does not loop ends after its length.
		public bool isPlaying => playedAt >= 0f && pausedAt < 0f && clip != null && (loop || Time.unscaledTime - playedAt < clip.length);
		public void Play() { playedAt = Time.unscaledTime; pausedAt = -1f; }
		public void Stop() { playedAt = pausedAt = -1f; }
		public void Pause() { if (isPlaying) pausedAt = Time.unscaledTime; }
		public void UnPause() { if (pausedAt >= 0f) { playedAt += Time.unscaledTime - pausedAt; pausedAt = -1f; } }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		// Every mixer has its Master group; as a placeholder for the editor's mixer asset, it makes a group the game asks for by name.
		public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup> { new AudioMixerGroup { name = "Master" } };
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (!groups.Exists(g => g.name.Contains(subPath))) groups.Add(new AudioMixerGroup { name = subPath });
			return groups.FindAll(g => g.name.Contains(subPath)).ToArray();
		}
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}
